using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.JetBrains.Annotations;
using Belvinix.Core.Data.Model.Interfaces;
using ALVITIA.Common.Caption;

namespace Belvinix.Core.Data.Model.SkiRules
{
    /// <summary>
    /// Дерево правил. 
    /// <para>Для корректной сериализации/десериализации необходимо регистрировать все объекты правил при помощи атрибута <see cref="XmlIncludeAttribute"/></para>
    /// <para>Для корректной сериализации/десериализации каждый объект правила должен содержать пустоной конструктор</para>
    /// </summary>
    [XmlInclude(typeof(RuleSkiExtendedCategory))]
    [XmlInclude(typeof(RuleSkiCategoryId))]
    [XmlInclude(typeof(RuleAnySingle))]
    [XmlInclude(typeof(RuleNot))]
    [XmlInclude(typeof(RuleCount))]
    [XmlInclude(typeof(RuleAll))]
    [XmlInclude(typeof(RuleAny))]
    [XmlType(TypeName = "Rule")]
    public abstract class RuleBase : ITree<RuleBase>, INamedEntity
    {
        /// <summary>
        /// Проверка на соответствие правилу.
        /// <para>Вызывается после того как правило было заполнено данными для обработки</para>
        /// <para>Метод должен помечать IsUsed для всех товаров которые были потрачены в ходе определения соответствия</para>
        /// </summary>
        /// <param name="receipt">Данные-контекст</param>
        /// <returns>Определение соответствия</returns>
        public abstract bool IsSaticfed([NotNull] List<ProcessingData> receipt);

        /// <summary>
        /// One serializer is built for the RuleBase hierarchy, so every concrete rule type must
        /// appear in an XmlInclude attribute above or serialization fails.
        /// </summary>
        private static readonly XmlSerializer Serializer = XmlSerializerHelper.GetSerializer(typeof(RuleBase));

        protected RuleBase()
        {
            // New rules start at rank 1 unless the rank is set afterwards.
            Rank = 1;
        }

        /// <summary>
        /// Имя правила
        /// </summary>
        [Browsable(false)]
        [Caption("Имя")]
        [XmlAttribute]
        public string Name { get; set; }
        
        /// <summary>
        /// Ранг срабатывания правил. Указывает на порядок срабатываний правил от меньшего ранга к большему.
        /// <para>Правила с одинаковым рангом <see cref="Rank"/> не упоряядочиваются</para>
        /// </summary>
        [Browsable(false)]
        [XmlAttribute]
        public int Rank { get; set; }

        /// <summary>
        /// Проверка на соответствие правилу.
        /// <para>ВАЖНО: Не пригоден для использования в рамках не тестирования</para>
        /// </summary>
        /// <param name="receipt">товары</param>
        /// <returns>соответствия. Индексы одинаковы с <see cref="receipt"/>. null если нет совпадения</returns>
        [CanBeNull]
        public bool[] IsSaticfed([NotNull] IList<IProduct> receipt)
        {
            // The products are wrapped in fresh entries with IsUsed false, so this overload never
            // reads or changes any usage state held by the caller.
            var receiptInternal = receipt.Select(a => new ProcessingData { Product = a, IsUsed = false }).ToList();
            // The result has one flag per input product, in the same order; a failed match gives
            // null rather than an all-false array.
            return IsSaticfed(receiptInternal) ? receiptInternal.Select(a => a.IsUsed).ToArray() : null;
        }

        /// <summary>
        /// Получение вспомогательного снимка состояния для использованных в receipt товаров. Использовать в комбинации с <see cref="ApplyUsingsSnapshotHelper"/>
        /// </summary>
        protected static bool[] GetUsingsSnapshotHelper(List<ProcessingData> receipt)
        {
            // The copy is positional, so the receipt must not be reordered, grown or shrunk before
            // the snapshot is applied again.
            var usingsSnapshot = new bool[receipt.Count];
            for (var i = 0; i < receipt.Count; i++)
            {
                usingsSnapshot[i] = receipt[i].IsUsed;
            }
            return usingsSnapshot;
        }

        /// <summary>
        /// Применение вспомогательного снимка состояния для использованных в receipt товаров. Применение всегда безоговорочное, даже если правило удовлетворено!
        /// Использовать в комбинации с <see cref="GetUsingsSnapshotHelper"></see>
        /// </summary>
        protected static void ApplyUsingsSnapshotHelper(IList<ProcessingData> receipt, bool[] usingsSnapshot)
        {
            // A snapshot taken from a receipt of a different length cannot be mapped back item by
            // item, so this throws.
            if (usingsSnapshot.Length != receipt.Count) { throw new InvalidOperationException(); }
            for (var i = 0; i < receipt.Count; i++)
            {
                receipt[i].IsUsed = usingsSnapshot[i];
            }
        }

        /// <summary>
        /// Родительское правило
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public RuleBase Parent { get; set; }

        /// <summary>
        /// Подправила
        /// </summary>
        /// <returns> Подправила</returns>
        [NotNull]
        [Browsable(false)]
        public abstract IEnumerable<RuleBase> Children { get; }

        /// <summary>
        /// Добавить правило
        /// </summary>
        /// <exception cref="InvalidOperationException">Добавление к выбранному правилу не поддерживается.</exception>
        /// <param name="child">добавляемый эл-т</param>
        public abstract void AddChild([NotNull] RuleBase child);

        /// <summary>
        /// Объем/количество эл-тов под этим правилом. Отрицательный результат если не определено.
        /// </summary>
        public abstract int Volume();

        /// <summary>
        /// Детей для сериализации
        /// </summary>
        [XmlArray("Children")]
        [Browsable(false)]
        [CanBeNull]
        public List<RuleBase> SerializeChildren { get; set; }

        /// <summary>
        /// Подговить объект дерев правил к сериализации (нужно для перекладывания Children в SerializeChildren)
        /// </summary>
        private void BeforeSerialize()
        {
            // Children is computed and is not serialized, so the tree is copied into
            // SerializeChildren, recursively, before the serializer runs.
            SerializeChildren = new List<RuleBase>();
            foreach (var a in Children)
            {
                SerializeChildren.Add(a);
                a.BeforeSerialize();
            }
        }

        /// <summary>
        /// Восстановить проинтерпретировнного сериализованного дерева (перенос <see cref="SerializeChildren"/> в <see cref="Children"/>)
        /// </summary>
        private void AfterDeserialize()
        {
            // A null list means this node was not freshly deserialized, or has already been
            // restored, so calling it again throws.
            if (SerializeChildren == null) { throw new InvalidOperationException("only once, after deserealize"); }
            foreach (var a in SerializeChildren)
            {
                // AddChild on a leaf throws NotSupportedException, which is not caught below, so
                // XML that gives children to a leaf rule fails here.
                AddChild(a);
                a.AfterDeserialize();
            }
            // The list is cleared so children are held only in Children and a second restore is
            // caught by the check above.
            SerializeChildren = null;
        }

        /// <summary>
        /// Сериализация
        /// </summary>
        /// <param name="rule">эл-т для сериализации</param>
        /// <param name="target">куда сериализовать</param>
        public static void SerializeXml([NotNull] RuleBase rule, [NotNull] TextWriter target)
        {
            // This writes SerializeChildren on every node of the tree, so serializing changes the
            // objects being serialized.
            rule.BeforeSerialize();
            Serializer.Serialize(target, rule);
        }

        /// <inheritdoc cref="SerializeXml(Belvinix.Core.Data.Model.SkiRules.RuleBase,System.IO.TextWriter)"/>
        public static string SerializeXml([NotNull]RuleBase rule)
        {
            using (var stream = new StringWriter())
            {
                SerializeXml(rule, stream);
                return stream.ToString();
            }
        }

        /// <summary>
        /// Десериализация
        /// </summary>
        /// <param name="ruleSource">из чего десериализовать</param>
        /// <returns>результат десериализации</returns>
        /// <exception cref="RuleFormatException">Десериализаци не поддерживается из за типа xml или его структуры (невозможно добавить в неподдерживаемые объекты)</exception>
        [NotNull]
        public static RuleBase DeserializeXml([NotNull] TextReader ruleSource)
        {
            try
            {
                // Only InvalidOperationException is wrapped as RuleFormatException, which covers
                // the errors XmlSerializer reports for bad XML.
                var result = (RuleBase)Serializer.Deserialize(ruleSource);
                result.AfterDeserialize();
                return result;
            }
            catch (InvalidOperationException exception)
            {
                throw new RuleFormatException(exception.Message, exception);
            }
        }

        /// <inheritdoc cref="SerializeXml(Belvinix.Core.Data.Model.SkiRules.RuleBase,System.IO.TextWriter)"/>
        public void Serialize([NotNull] TextWriter target)
        {
            SerializeXml(this, target);
        }

        /// <inheritdoc cref="SerializeXml(Belvinix.Core.Data.Model.SkiRules.RuleBase,System.IO.TextWriter)"/>
        public string Serialize()
        {
            using (var writer = new StringWriter())
            {
                SerializeXml(this, writer);
                return writer.ToString();
            }
        }
    }
}
