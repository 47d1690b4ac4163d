using System;
using Belvinix.Common.Misc;
using Belvinix.Core.Data.Access.Helpers;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Data.Model.Base;

namespace Belvinix.Core.Data.Access
{
	/// <summary>
	/// Base for deciding how a purchase splits between the client's money and bonus accounts.
	/// Subclasses override Determine; until it runs, MoneyAmount and BonusAmount report the opening
	/// balances instead of the split.
	/// </summary>
	public abstract class BonusController
	{
		protected readonly BonusContext _bonusContext;

		protected decimal BonusAmountInit;

		protected Bonus ClientBonus;

		protected bool IsDetermined;

		protected decimal MoneyAmountInit;

		protected BonusController()
		{
			_bonusContext = new BonusContext();
		}

		/// <summary>
		/// moneyDelta and bonusDelta are subtracted from the current balances, so the opening
		/// amounts exclude changes already applied by an operation in progress.
		/// </summary>
		protected BonusController(
			PriceContext priceContext, SuperAccount client, ServicePoint servicePoint,
			decimal totalCost, decimal moneyDelta = 0, decimal bonusDelta = 0, bool isAllowPureBonus = true, bool isNeedCheckSpBonuses = true)
			: this()
		{
			Contract.Requires<ArgumentNullException>(priceContext != null, "priceContext");
			Contract.Requires<ArgumentNullException>(client != null, "client");
			Contract.Requires<ArgumentNullException>(servicePoint != null, "servicePoint");

			// Both the context and the local receive the same currency and bonus type; the locals
			// are used right away to look up the client's accounts.
			Currency currency = _bonusContext.Currency = SkiObjectsHelper.Currency;
			BonusType bonus = _bonusContext.Bonus = SkiObjectsHelper.Bonus;

			// задаем начальные значения установленных тарифов 
			_bonusContext.SellPriceContext = priceContext;
			_bonusContext.Good = priceContext.Good;

			// получаем денежный счет клиента
			ClientMoney = client.FindAccountStockWithPrimaryProperty<Money>(currency);
			// A missing money account counts as a zero balance, so a null ClientMoney never
			// reaches the arithmetic below.
			MoneyAmountInit = IsClientMoneyExists ? ClientMoney.Amount - moneyDelta : 0;

			// получаем бонусный счет клиента
			ClientBonus = client.FindAccountStockWithPrimaryProperty<Bonus>(bonus);
			// With no bonus account, the opening bonus balance is zero.
			BonusAmountInit = IsClientBonusExists ? ClientBonus.Amount - bonusDelta : 0;

			// клиент
			_bonusContext.Client = client;
			// отказываем в любом случае, если нет денег и их нельзя оплатить бонусами
			if (!isAllowPureBonus && !IsClientMoneyExists && !(_bonusContext.Good is Belvinix.Core.Data.Model.MoneyStocks.Currency))
				throw new PriceManagerException("У клиента нет денежного счета"); 
			// TotalCost and ServicePoint are set before InitTariffs runs; the later tariff and
			// service point checks read them from the context.
			_bonusContext.TotalCost = totalCost;
			_bonusContext.ServicePoint = servicePoint;

			// инициализируем тарифы бонусов
			BonusControllerHelper.InitTariffs(_bonusContext);

			// для точек обслуживания
			if (isNeedCheckSpBonuses)
			{
				// If the service point has no bonus account of this type, the client's bonuses
				// count as zero, so none of them are spent here.
				Bonus spBonus = servicePoint.FindAccountStockWithPrimaryProperty<Bonus>(bonus);
				if (spBonus == null)
					BonusAmountInit = 0;
			}
		}

		protected Money ClientMoney { get; set; }

		/// <summary>
		/// Получает сумму бонусов, которые клиент сможет накапливать в данной точке обслуживания.
		/// </summary>
		/// <value>Сумма бонусов.</value>
		public decimal BonusAmountToAdd { get; protected set; }

		/// <summary>
		/// Получает порядок оплаты между денежным и бонусным счетом.
		/// </summary>
		/// <value>Порядок оплаты.</value>
		public OrderOfPayments OrderOfPayments
		{
			// With no bonus-accrual tariff, money is spent first.
			get { return IsTariffOnBonusAddExists ? _bonusContext.TariffOnBonusAdd.Extension.OrderOfPayments : OrderOfPayments.MoneyFirst; }
		}

		/// <summary>
		/// Получает сумму, котороая будет оплачена денегами клиента.
		/// </summary>
		/// <value>Сумма.</value>
		public decimal MoneyAmount 
		{
			// Before Determine, this returns the opening money balance, not the amount to pay.
			get { return IsDetermined ? _bonusContext.MoneyAmount : MoneyAmountInit; }
		}

		/// <summary>
		/// Получает сумму, которая будет оплачена бонусами клиента.
		/// </summary>
		/// <value>Сумма.</value>
		public decimal BonusAmount 
		{
			get { return IsDetermined ? _bonusContext.BonusAmount : BonusAmountInit; }
		}

		/// <summary>
		/// Вычисляет сумму, необходимые для оплаты бонусами и деньгами.
		/// </summary>
		public virtual void Determine() { IsDetermined = true; }

		/// <summary>
		/// Works out the bonus points earned on val. It runs the accrual tariff with its extension
		/// force-enabled and rounds using that tariff's rounding. It needs TariffOnBonusAdd to be
		/// non-null.
		/// </summary>
		protected decimal GetAmountValue(decimal val)
		{
			PriceStack stack = GetBonusAddPriceStack(true);
			return PriceCalculator.Round(PriceManager.Instance.GetAppliedPercentableValue(val, _bonusContext.Bonus, stack.Amount), _bonusContext.TariffOnBonusAdd.Extension.Round);
		}

		/// <summary>
		/// Builds a fresh price context paid in bonuses. With countAdd, a copy of the accrual
		/// tariff is enabled, so the stored tariff keeps its own state. Without countAdd, the
		/// stored tariff is used as is, so its Allow result can be checked.
		/// </summary>
		private PriceStack GetBonusAddPriceStack(bool countAdd)
		{
			PriceContext priceContext = PriceManager.Instance.InitPriceContext(_bonusContext.SellPriceContext);
			priceContext.Pay = _bonusContext.Bonus;
			// -1 is set on every call rather than taken from the sell context.
			priceContext.FixedAmount = -1;
			// накладываем клиента, чтобы можно было узнать скидку клиента
			if(priceContext.Client == null)
				PriceManager.Instance.ApplyClient(_bonusContext.Client, priceContext, true);

			BaseTariff tariff = _bonusContext.TariffOnBonusAdd;
			if (countAdd)
			{
				// The copy keeps Enable from changing the tariff held in the context, which
				// IsTariffOnBonusPayAllowded still reads without the change.
				tariff = BaseTariff.CopyAsNew(tariff);
				tariff.Extension.Enable();
			}

			PriceStack stack = tariff.Calculate(priceContext);
			return stack;
		}

		protected bool IsClientMoneyExists
		{
			get { return ClientMoney != null; }
		}

		// если счет существовал в БД и денежная операция не запущена (покупка, транзакция, мягкие бонусы), то считаем его существовавшим
		protected bool IsClientMoneyExistsInDb
		{
			// An account created by an operation that is not yet committed does not count as
			// existing here.
			get { return ClientMoney != null && !ClientMoney.IsNotCommitted; }
		}

		protected bool IsClientBonusExists
		{
			get { return ClientBonus != null; }
		}

		// если счет существовал в БД и бонусная операция не запущена (покупка, транзакция, мягкие бонусы), то считаем его существовавшим
		protected bool IsClientBonusExistsInDb
		{
			get { return ClientBonus != null && !ClientBonus.IsNotCommitted; }
		}

		/// <summary>
		/// Получает значение, указывающее, возможно ли клиенту данной точки обслуживания начислить бонусы.
		/// </summary>
		/// <value>Да - возможно, нет - невозможно.</value>
		public bool IsCanAddBonuses
		{
			get; protected set;
		}

		/// <summary>
		/// Получает значение, указывающее, возможна ли оплата данного товара клиенту на бонусы.
		/// Если бонусы не указанны - истина.
		/// </summary>
		/// <value>Да - возможно, нет - невозможно.</value>
		public bool IsCanPayByBonuses
		{
			get; protected set;
		}

		/// <summary>
		/// Получает значение, указывающее, разрешены ли в точке обслуживания бонусы.
		/// </summary>
		/// <value>Да - разрешены, нет - запрещены.</value>
		public bool IsServicePointHasBonus
		{
			get { return _bonusContext.ServicePoint.FindAccountStockWithPrimaryProperty<Bonus>(SkiObjectsHelper.Bonus) != null; }
		}

		/// <summary>
		/// Получает значение, указывающее, возможна ли оплата данного товара клиенту на деньги.
		/// </summary>
		/// <value>Да - возможно, нет - невозможно.</value>
		public bool IsCanPayByMoney
		{
			get; protected set;
		}

		public bool IsTariffOnBonusAddExists
		{
			get { return _bonusContext.TariffOnBonusAdd != null; }
		}

		public bool IsTariffOnBonusPayExists
		{
			get { return _bonusContext.TariffOnPay != null; }
		}

		public bool IsCompletePay
		{
			// With no accrual tariff, payment is treated as complete, meaning the whole cost is
			// paid from one account.
			get { return IsTariffOnBonusAddExists ? _bonusContext.TariffOnBonusAdd.Extension.IsCompletePay : true; }
		}

		protected bool TariffOnBonusAddCanAddBonus
		{
			get { return IsTariffOnBonusAddExists && _bonusContext.TariffOnBonusAdd.Extension.CanAddBonus; }
		}

		public bool IsTariffOnBonusPayAllowded
		{
			// The && skips the tariff calculation when there is no accrual tariff, which
			// GetBonusAddPriceStack would otherwise dereference.
			get { return IsTariffOnBonusAddExists && GetBonusAddPriceStack(false).Allow; }
		}

		/// <summary>
		/// Holds the shared state for one decision. MoneyAmount and BonusAmount are the split being
		/// built, and their sum is meant to equal TotalCost.
		/// </summary>
		public class BonusContext
		{
			public decimal BonusAmount;
			public Stock Good;
			public decimal MoneyAmount;
			public ServicePoint ServicePoint;
			public BaseTariff TariffOnBonusAdd;
			public BaseTariff TariffOnPay;
			public decimal TotalCost;

			public PriceContext SellPriceContext { get; set; }

			public Currency Currency { get; set; }

			public BonusType Bonus { get; set; }

			public SuperAccount Client { get; set; }

			public void DecideAllByMoney()
			{
				MoneyAmount = TotalCost;
			}

			public void DecideAllByBonus()
			{
				BonusAmount = TotalCost;
			}

			public void SetValues(decimal moneyAmount, decimal bonusAmount)
			{
				MoneyAmount = moneyAmount;
				BonusAmount = bonusAmount;
			}
		}
	}
}
