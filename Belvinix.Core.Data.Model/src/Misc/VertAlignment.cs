/*
 * Vertical alignment choices matching HorzAlignment: Default is 0, and Top, Center and Bottom are
 * 1 to 3.
 */
namespace Belvinix.Core.Data.Model.Misc
{
    public enum VertAlignment
    {
        Default = 0,
        Top = 1,
        Center = 2,
        Bottom = 3,
    }
}
