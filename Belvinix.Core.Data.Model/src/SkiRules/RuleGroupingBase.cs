using System.Collections.Generic;

namespace Belvinix.Core.Data.Model.SkiRules
{
    /// <summary>
    /// Операция. Выделение нескольких объектов определенной категории
    /// </summary>
    public abstract class RuleGroupingBase : RuleBase
    {
        /// <summary>
        /// Children are checked in the order they were added, which decides which rule gets a
        /// product first.
        /// </summary>
        private List<RuleBase> _rulesInternal = new List<RuleBase>();

        /// <summary>
        /// Конструктор для десериализации
        /// </summary>
        protected RuleGroupingBase()
        {
        }

        /// <summary>
        /// Конструктор для десериализации
        /// </summary>
        /// <param name="child">Дети</param>
        protected RuleGroupingBase(params RuleBase[] child)
        {
            AddRules(child);
        }

        /// <summary>
        /// Добавить правило к этому правилу
        /// </summary>
        /// <param name="child">добавляемое правило</param>
        public RuleGroupingBase AddRules(params RuleBase[] child)
        {
            foreach (var a in child)
            {
                _rulesInternal.Add(a);
                // Parent is set here but not in AddChild, so deserialized trees have no Parent
                // links in grouping nodes.
                a.Parent = this;
            }
            return this;
        }

        /// <summary>
        /// Подправила
        /// </summary>
        /// <returns> Подправила</returns>
        public override IEnumerable<RuleBase> Children
        {
            // Read-only wrapper, so callers must go through AddRules or AddChild to change the
            // list.
            get { return _rulesInternal.AsReadOnly(); }
        }

        /// <summary>
        /// Дети
        /// </summary>
        protected List<RuleBase> RulesInternal
        {
            get { return _rulesInternal; }
        }

        /// <summary>
        /// Добавить правило.
        /// </summary>
        /// <param name="child">добавляемый эл-т</param>
        public override void AddChild(RuleBase child)
        {
            // Guards against a null list before adding.
            if (_rulesInternal == null) { _rulesInternal = new List<RuleBase>(); }
            _rulesInternal.Add(child);
        }

        /// <summary>
        /// Объем/количество эл-тов под этим правилом. Отрицательный результат если не определено.
        /// </summary>
        /// <returns>Сумма объемов подправил</returns>
        public override int Volume()
        {
            var result = 0;
            foreach (var a in _rulesInternal)
            {
                // A negative child volume, meaning unknown, is added in as is, and a child RuleNot
                // makes this throw.
                result += a.Volume();
            }
            return result;
        }
    }
}
