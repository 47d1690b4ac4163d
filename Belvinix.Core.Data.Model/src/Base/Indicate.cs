/*
 * Describes turnstile indication, made up of three lights and a horn, and converts it to and from
 * one integer mask through IndicateStuff. Equality, hashing and database mapping all use that
 * mask, so any two instances with the same mask count as the same indication. The nested Mapper
 * stores an Indicate property as that integer and always reads it back into a new instance.
 */
using System;
using DordaRex.Hardware;
using BLToolkit.Mapping;

namespace Belvinix.Core.Data.Model.Base
{
    /// <summary>
    /// Индикация на турникете (лампы и сигнал); хранится в колонке AccessCode как маска IndicateStuff
    /// </summary>
    [Serializable]
    public class Indicate : IIndicateBlLib
    {
        /// <summary>Без индикации</summary>
        public static readonly Indicate NoIndicate = new Indicate();

        public static Indicate CreateInstance()
        {
            return new Indicate();
        }

        public bool IsIndicate { get; set; }
        public Light Red { get; set; }
        public Light Green { get; set; }
        public Light Yellow { get; set; }
        public Signal Horn { get; set; }

        /// <summary>Маска индикации</summary>
        public int AccessCode
        {
            // When IsIndicate is false the mask is 0, whatever the lights and horn hold.
            get { return IsIndicate ? IndicateStuff.Mask(this) : 0; }
            set { IndicateStuff.Parse(value, this); }
        }

        public override bool Equals(object obj)
        {
            var other = obj as Indicate;
            // Compares masks only, so every instance with IsIndicate false equals NoIndicate and
            // all the others like it.
            return other != null && other.AccessCode == AccessCode;
        }

        public override int GetHashCode()
        {
            // The hash is the mask itself, which keeps it consistent with Equals.
            return AccessCode;
        }

        public override string ToString()
        {
            return IndicateStuff.ToString(this);
        }

        /// <summary>
        /// Маппер: индикация хранится числом (маской)
        /// </summary>
        public class Mapper : MemberMapper
        {
            public override object GetValue(object o)
            {
                var value = (Indicate)base.GetValue(o);
                // A null property is written as 0.
                return value == null ? 0 : value.AccessCode;
            }

            public override void SetValue(object o, object value)
            {
                // Always builds a fresh Indicate; a null column value becomes mask 0.
                base.SetValue(o, new Indicate { AccessCode = value == null ? 0 : MappingSchema.ConvertToInt32(value) });
            }
        }
    }
}
