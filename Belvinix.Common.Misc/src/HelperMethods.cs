/*
 * Builds CSS rules that colour place shapes by status and type. Each method emits one rule per
 * ColorDesc with a non-blank PlaceTypeName and joins the rules with newlines, so empty input gives
 * an empty string.
 */
using Belvinix.Common.PlaceSelection;
using Belvinix.Common.PlaceSelection.Contracts.Api.Common.Objects;
using System.Collections.Generic;
using System.Linq;

namespace Belvinix.Common.Misc
{
	public static class HelperMethods
	{
		public static string GeneratePlaceTypesCss(IEnumerable<ColorDesc> colorDescs)
		{
			// For Status Occupied, type VIP and colour red, this gives
			// ".dk-endPlace.dk-status-Occupied.dk-type-VIP { fill: red; }"; the doubled braces in
			// the format are literal braces.
			var statuses = colorDescs
				.Where(x => !string.IsNullOrWhiteSpace(x.PlaceTypeName))
				.Select(x => string.Format(".dk-endPlace.dk-status-{0}.dk-type-{1} {{ fill: {2}; }}", x.Status.ToString(), x.PlaceTypeName, x.Color));

			return string.Join(System.Environment.NewLine, statuses);
		}

		public static string GeneratePlaceTypesSelectedCss(IEnumerable<ColorDesc> colorDescs)
		{
			// Only Occupied entries are used, yet each rule is written for the Selected status
			// with an extra dk-selected class, so that type's occupied colour also fills its
			// selected state.
			var statuses = colorDescs
				.Where(e => !string.IsNullOrWhiteSpace(e.PlaceTypeName) && e.Status == PlaceStatus.Occupied)
				.Select(x => string.Format(".dk-endPlace.dk-status-{0}.dk-type-{1}.dk-selected {{ fill: {2}; }}", PlaceStatus.Selected.ToString(), x.PlaceTypeName, x.Color));

			return string.Join(System.Environment.NewLine, statuses);
		}
	}
}
