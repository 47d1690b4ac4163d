/*
 * Root of the hardware tree, exposing the ports that lead to controllers.
 */
namespace DordaRex.Hardware
{
    /// <summary>
    /// Компьютер
    /// </summary>
    public interface IComputer : ICommunicationBase
    {
	ICommunicationPort[] Ports { get; }
    }
}
