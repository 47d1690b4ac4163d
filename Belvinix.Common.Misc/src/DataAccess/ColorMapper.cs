using System.Drawing;
using BLToolkit.Mapping;

namespace Belvinix.Common.Misc.DataAccess
{
    /// <summary>
    /// Маппер
    /// </summary>
    public class ColorMapper : MemberMapper
    {

        #region MemberMapper implementation

        /// <summary>Gets the memeber value</summary>
        /// <param name="o">An object to take the value from.</param>
        /// <returns>
        /// The memeber value taken from the <b>o</b> object.
        /// </returns>
        public override object GetValue(object o)
        {
            // Throws if the member holds null or a non-Color value, because of the unboxing cast.
            var value = (Color)base.GetValue(o);
            // Color.Empty is stored as NULL and any other colour as a 32-bit ARGB int; for
            // example, opaque red becomes -65536 (0xFFFF0000).
            return value == Color.Empty ? (int?)null : value.ToArgb();
        }

        /// <summary>Sets the memeber value</summary>
        /// <param name="o">An object to set value to.</param>
        /// <param name="value">A value to set.</param>
        public override void SetValue(object o, object value)
        {
            // The reverse of GetValue: NULL reads back as Color.Empty.
            if (value == null)
                base.SetValue(o, Color.Empty);
            else
            {
                // FromArgb keeps only the ARGB value, so a named colour reads back as an unnamed
                // one with equal components.
                var color = Color.FromArgb(MappingSchema.ConvertToInt32(value));
                base.SetValue(o, color);
            }
        }

        #endregion

    }
}
