namespace Belvinix.Common.Misc
{
    /// <summary>
    /// Класс, связывающий Item и его нормальное описание.
    /// По умолчанию ItemContainerGenerator не определяет TextPath.
    /// Для совместимости с предыдущими версиями ItemsContolEditor и ItemContainerGenerator.
    /// </summary>
    public class LabeledItem<TItem>
    {
        /// <summary>
        /// Элемент.
        /// </summary>
        public LabeledItem(TItem item, string label)
        {
            // Label is fixed at construction, while Item can be replaced later.
            Item = item;
            Label = label;
        }

        /// <summary>
        /// Описание.
        /// </summary>
        public string Label { get; private set; }

        /// <summary>
        /// Сам объект.
        /// </summary>
        public TItem Item { get; set; }

        public override string ToString()
        {
            // Controls that display items through ToString show the label.
            return Label;
        }
    }
}
