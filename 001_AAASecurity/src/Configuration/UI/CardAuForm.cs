using AAASecurity.Authentification;

namespace AAASecurity.Configuration.UI
{
	/// <summary>
	/// Окно входа по карте. Пока здесь только конструктор, которым его создает CardStrategy.GetUserForm;
	/// элементы окна и чтение карты приходят вместе с остальными окнами входа.
	/// </summary>
	public partial class CardAuForm : UserForm
	{
		public CardAuForm(CardStrategy strategy, string appName)
			: base(strategy)
		{
		}
	}
}
