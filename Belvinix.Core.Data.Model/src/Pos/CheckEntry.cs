namespace Belvinix.Core.Data.Model.Pos
{
    /// <summary>
    /// Строка чека
    /// </summary>
    public abstract class CheckEntry
    {
        /// <summary>Создать строку с текстом</summary>
        /// <param name="text">текст</param>
        protected CheckEntry(string text)
        {
            Text = text;
        }

        /// <summary>Текст строки</summary>
        public virtual string Text { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }
}
