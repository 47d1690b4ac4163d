/*
 * Converts indication settings to and from one packed int and renders them as Russian text. Parse
 * unpacks four 7-bit fields into a caller-supplied IIndicateBlLib, Mask packs them back using the
 * same shift table, and ToString reads the object directly.
 */
using System;
using System.Text;
using ALVITIA.Common.Caption;

namespace DordaRex.Hardware
{
    public static class IndicateStuff
    {
        /// <summary>
        /// Each mask keeps the low 7 bits of one byte: red in the top byte, then green, yellow and
        /// horn; bit 31 and each byte's top bit drop out of the fields.
        /// </summary>
        private static readonly int RedMask = 0x7F000000;
        private static readonly int GreenMask = 0x007F0000;
        private static readonly int YellowMask = 0x00007F00;
        private static readonly int HornMask = 0x0000007F;

        private static readonly int RedShift = 24;
        private static readonly int GreenShift = 16;
        private static readonly int YellowShift = 8;
        private static readonly int HornShift = 0;


        private static readonly LocalizedEnumConverter _lightConverter = new LocalizedEnumConverter(typeof(Light));
        private static readonly LocalizedEnumConverter _hornConverter = new LocalizedEnumConverter(typeof(Signal));

        /// <summary>
        /// Fills and returns the same object passed in; a null target throws ArgumentException.
        /// Example: 0x01020300 gives red 1 (On), green 2, yellow 3 and horn 0 (Off).
        /// </summary>
        public static IIndicateBlLib Parse(int inIndicateMask, IIndicateBlLib inIndicate)
        {
            if (inIndicate == null)
            {
                throw new ArgumentException("inIndicate");
            }

            // Any set bit counts, even bits the field masks drop, so IsIndicate can be true with
            // all four fields zero.
            inIndicate.IsIndicate = (inIndicateMask != 0);

            int mask;
            UInt32 red;
            UInt32 green;
            UInt32 yellow;
            UInt32 horn;

            mask = (inIndicateMask & RedMask);
            red = (UInt32)(mask >> RedShift);

            mask = (inIndicateMask & GreenMask);
            green = (UInt32)(mask >> GreenShift);

            mask = (inIndicateMask & YellowMask);
            yellow = (UInt32)(mask >> YellowShift);

            mask = (inIndicateMask & HornMask);
            horn = (UInt32)(mask >> HornShift);

            // Values are cast without range checks, so a field above the last defined member still
            // becomes a value of the enum.
            inIndicate.Red = (Light)red;
            inIndicate.Green = (Light)green;
            inIndicate.Yellow = (Light)yellow;
            inIndicate.Horn = (Signal)horn;

            return inIndicate;
        }

        /// <summary>
        /// Inverse of Parse when every field is within 0 to 127; IsIndicate is not stored, so an
        /// all-Off setting packs to 0 and parses back with IsIndicate false.
        /// </summary>
        public static int Mask (IIndicateBlLib inIndicate)
        {
            int mask =  0;
            mask |= (int)inIndicate.Red << RedShift;
            mask |= (int)inIndicate.Green << GreenShift;
            mask |= (int)inIndicate.Yellow << YellowShift;
            mask |= (int)inIndicate.Horn << HornShift;
            return mask;
        }

	public static string ToString (IIndicateBlLib inIndicate)
	{
	    if (inIndicate == null)
	    {
		throw new ArgumentException("inIndicate");
	    }
		    
	    var b = new StringBuilder(200);
 	    if(!inIndicate.IsIndicate)
            {
                    b.Append("Нет индикации");
            }else{
		// Order is red, yellow, green, horn; On prints the bare colour name, and any other
		// non-zero value adds the converter text.
		if(inIndicate.Red != 0)
		{
		    if (inIndicate.Red == Light.On)
		    {
                        b.Append("Красный, ");
                    }else
		    {    
			b.AppendFormat("Красный {0}, ", _lightConverter.ConvertToString(inIndicate.Red));
		    }
		}
		
		if(inIndicate.Yellow != 0)
		{
                    if(inIndicate.Yellow == Light.On)
	            {
            	        b.Append("Желтый, ");
	            }else
		    {    
			b.AppendFormat("Желтый {0}, ", _lightConverter.ConvertToString(inIndicate.Yellow));
		    }
		}
		
		if (inIndicate.Green != 0)
		{
		    if(inIndicate.Green == Light.On)
		    {
		        b.Append("Зеленый, ");
		    }else 
		    {
		        b.AppendFormat("Зеленый {0}, ", _lightConverter.ConvertToString(inIndicate.Green));
		    }
		}
		
		if(inIndicate.Horn != 0)
		{ 
		    b.AppendFormat("Звук {0}, ",_hornConverter.ConvertToString(inIndicate.Horn));
		}
		    // Drops the trailing ", "; with the flag set and every field zero, the builder is
		    // empty and is left as it is.
		    if (b.Length >= 2)
		    {
		        b.Remove(b.Length - 2, 2);
		    }
	    }			
	    return b.ToString();
	}
    }
}
