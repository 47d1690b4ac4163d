namespace Belvinix.Core.Data.Model.ItfClasses
{
}
