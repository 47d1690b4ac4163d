/*
 * Horizontal alignment choices: Default is 0, and Near, Center and Far follow as 1 to 3.
 */
namespace Belvinix.Core.Data.Model.Misc
{
    public enum HorzAlignment
    {
        Default = 0,
        Near = 1,
        Center = 2,
        Far = 3,
    }
}
