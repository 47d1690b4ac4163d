/*
 * Bank transaction states: None is 0, and the others follow implicitly as 1 to 4.
 */
namespace Belvinix.Core.Data.Model.Pos
{
	public enum SostBankTransaction
	{
		None = 0,
		Register,
		Cancel,
		Return,
		Unconfirmed
	}
}
