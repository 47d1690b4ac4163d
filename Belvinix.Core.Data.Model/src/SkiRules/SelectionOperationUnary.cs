using System.Collections.Generic;
using System.Xml.Serialization;

namespace Belvinix.Core.Data.Model.SkiRules
{
    /// <summary>
    /// Операция, берет договор из другой операции
    /// </summary>
    public abstract class SelectionOperationUnary : RuleBase
    {
        /// <summary>
        /// Цель (то над чем ведется операция)
        /// </summary>
        [XmlIgnore]
        public RuleBase Target { get; set; }

        /// <summary>
        /// Конструктор для десериализахии при помощи <see cref="XmlSerializer"/>
        /// </summary>
        protected SelectionOperationUnary()
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="target">Цель (то над чем ведется операция)</param>
        protected SelectionOperationUnary(RuleBase target)
        {
            SetTarget(target);
        }

        /// <summary>
        /// Установка цели
        /// </summary>
        /// <param name="target">цель</param>
        /// <returns>результат (себя)</returns>
        public SelectionOperationUnary SetTarget(RuleBase target)
        {
            Target = target;
            // Parent is set only on this path; AddChild, which deserialization uses, leaves Parent
            // of the target unset.
            if (Target != null) { Target.Parent = this; }
            return this;
        }

        /// <summary>
        /// Подправила
        /// </summary>
        /// <returns> Подправила</returns>
        public override IEnumerable<RuleBase> Children
        {
            // The target is the only child; a rule with no target reports no children.
            get { if (Target != null)  { yield return Target; }   }
        }

        /// <summary>
        /// Добавить правило. Выдает исключение, если цель уже задана, так как данный список может содержать только 1 правило.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Цель уже задана.</exception>
        /// <param name="child">добавляемый эл-т</param>
        public override void AddChild(RuleBase child)
        {
            // Only one target is allowed, so a second child from XML throws
            // InvalidOperationException, which is not wrapped as RuleFormatException.
            if (Target != null) { throw new System.InvalidOperationException(); }
            // Unlike SetTarget, this does not set the child's Parent.
            Target = child;
        }
    }
}
