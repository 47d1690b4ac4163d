/*
 * Caption attribute that binds the given resource name to the StockNameCaptions type.
 */
#region
using ALVITIA.Common.Caption;
using Belvinix.Common.Captions;

#endregion

namespace Belvinix.Common
{
	internal class StockNameCaptionAttribute : CaptionAttribute
	{
		public StockNameCaptionAttribute(string resourceName) : base(typeof(StockNameCaptions), resourceName)
		{
		}
	}
}
