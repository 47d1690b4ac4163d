namespace Belvinix.Core.SkiLease.StateMachine
{
    /// <summary>
    /// Триггер, ставится в очередь автомата и запускает переход текущего состояния с тем же именем триггера.
    /// </summary>
    public class Trigger
    {
        /// <summary>
        /// Имя триггера
        /// </summary>
        public string Name { get; private set; }

        public Trigger(string name)
        {
            Name = name;
        }
    }
}
