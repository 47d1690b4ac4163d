/*
 * Base for stocks whose concrete class corresponds to a StockName code. StockType is resolved
 * lazily from the runtime type through MapDataDictionary, and after the first assignment it
 * rejects values that contradict that type. When BLToolkit materialises rows, TypableStockFactory
 * reads the StockType column and switches the object mapper to the matching subclass, so one query
 * can yield different stock subclasses.
 */
using System;
using System.Xml.Serialization;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Core.Data.Model.Base;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using BLToolkit.TypeBuilder;
using System.Diagnostics;

namespace Belvinix.Core.Data.Model.Accounting
{
    [DebuggerDisplay(DbgDisplayPrefix + " Load: {LoadState}")]
    [ObjectFactory(typeof(TypableStockFactory))]
    public abstract class TypableStockBase : Stock
    {
        /// <summary>
        /// Debugger text, combined with LoadState in the attribute.
        /// </summary>
        internal const string DbgDisplayPrefix = "{StockType} #{Id}.";

        /// <summary>
        /// None means the type has not been determined yet.
        /// </summary>
        private StockName _stockType;
        /// <summary>
        /// With OnInsert = false, the column is written on insert but left out of updates.
        /// </summary>
        [NonUpdatable(OnInsert = false)]
        public StockName StockType
        {
            get
            {
                // The name is resolved from the runtime type on first read and cached.
                if (_stockType == StockName.None)
                {
                    _stockType = MapDataDictionary.GetStockName(GetType());
                }
                return _stockType;
            }
            set
            {
                // The first assignment is accepted without checking it against the runtime type.
                if (_stockType == StockName.None)
                {
                    _stockType = value;
                    return;
                }

                var t = MapDataDictionary.GetStockName(GetType());

                // Later assignments throw only when the runtime type maps to a different name. If
                // the runtime type maps to None, any value is accepted.
                if (t != StockName.None && t != value)
                {
                    throw new ArgumentException(string.Format(
                        "Для типа {0} допустимым является {1}, а не {2}",
                        GetType().FullName,
                        t,
                        value
                    ));
                }

                _stockType = value;
            }
        }

        protected TypableStockBase() : base() { }

        /// <summary>
        /// Фабрика, создающая экземпляры, соответствующие типу стока, заданному в БД
        /// </summary>
        public class TypableStockFactory : IObjectFactory
        {
            /// <summary>
            /// Создает экземпляр объекта заданного типа
            /// </summary>
            /// <param name="typeAccessor">Объект для создания экземпляра типа</param>
            /// <param name="context">Информация для создания экземпляра</param>
            public object CreateInstance(TypeAccessor typeAccessor, InitContext context)
            {
                // Builds a plain instance when there is no context, or when a LINQ source already
                // has inheritance mapping. Because && binds tighter than ||, this reads as context
                // == null || (IsLinqSource && mapping present).
                if (context == null || context.IsLinqSource && (context.ObjectMapper.InheritanceMapping != null
                                                                 && context.ObjectMapper.InheritanceMapping.Count
                                                                 > 0))
                {
                    return typeAccessor.CreateInstance();
                }
                // Without a data source and without parameters, or when building a child object,
                // it uses the default construction with the context.
                if (context.DataSource == null && context.Parameters == null || context.Parent != null)
                {
                    return typeAccessor.CreateInstance(context);
                }
                // Reads the StockType byte from the current row and converts it to a StockName.
                var v = context.MappingSchema.ConvertTo<StockName, byte>(
                    context.DataSource.GetByte(context.SourceObject,
                        context.DataSource.GetOrdinal("StockType")));
                var newType = MapDataDictionary.BltObjectType(v);

                if (newType == null)
                {
                    throw new Exception(string.Format("Неизвестный тип расширения стока: {0}", v));
                }

                // The context's mapper is replaced, so the rest of the row is mapped with the
                // subclass's fields. The cast throws if the resolved type does not derive from
                // TypableStockBase.
                context.ObjectMapper = context.MappingSchema.GetObjectMapper(newType);
                return (TypableStockBase) context.ObjectMapper.TypeAccessor.CreateInstance(context);
            }
        }
    }
}
