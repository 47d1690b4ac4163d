/*
 * Runs the scan-driven workflow of one point that gives out and takes back inventory, as a queued
 * finite state machine with six states: idle, inventory code entered, prepare order, opened order,
 * wait for cashier and close order. OnCodeInput parses every code, fills the store fields with
 * what the parser found and queues a trigger named after the code type. State and transition
 * actions then build a CurrentOrderContext of pending inventory, group, packet and reservation
 * changes, and queue internal triggers through DoTransition. When a handled scan sets
 * _orderCloseFlag, the order is revalidated, turned into a transaction stack, checked for a
 * cashier call and committed on entering the close state. Messages accumulate in
 * _codeProcessResult and are printed through the output interface by entry actions or handlers,
 * while Initialize supplies the ids that CreateProcatContext reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Core.CheckRights;
using Belvinix.Core.Composite.Procat;
using Belvinix.Core.Controllers;
using Belvinix.Core.Controllers.TransactionStuff;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.Helpers;
using Belvinix.Core.Data.Access.Misc;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.Packets;
using Belvinix.Core.Data.Model.Procat;
using Belvinix.Core.Data.Model.Procat.Reservation;
using Belvinix.Core.Data.Model.ServicePoints;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.SkiLease.ByCodeSelectors;
using Belvinix.Core.SkiLease.Packets;
using Belvinix.Core.SkiLease.StateMachine;
using Belvinix.Core.Transaction;
using Belvinix.Core.Transaction.Terminators;
using BLToolkit.DataAccess;

namespace Belvinix.Core.SkiLease
{
    /// <summary>
    /// Основная логическая часть
    /// </summary>
    public class ProcatMainLogicCode: IHasInstanceId
    {
        #region static members

        /// <summary>
        /// Command codes that can arrive as scanned input. GetTriggerByCodeType compares the
        /// trimmed code with CommandCashierAllow by ordinal string equality and then forces the
        /// code type to CodeTypes.CommandCashierAllow, whatever the parser reported.
        /// </summary>
        public static readonly string CommandCancel = "CANCEL";
        public static readonly string CommandStoredPledge = "PLEDGE";
        public static readonly string CommandCashierAllow = "CASHIER_ALLOW";

        #endregion

        #region members

        /// <summary>
        /// Внутренний конечный автомат
        /// </summary>
        private readonly ActiveStateMachine _stateMachine;

        /// <summary>
        /// Интерфейс для входящих команд для управления основной логикой
        /// </summary>
        private readonly IProcatMainLogicInput _input;

        /// <summary>
        /// Интерфейс для исходящих команд от основной логики для управления управления устройствами или контролом
        /// </summary>
        private readonly IProcatMainLogicOutput _output;

        /// <summary>
        /// Событие, сигнализирующее о действиях на конечном автомате для дальнейшей логики, отличной от логики
        /// использующей MainLogicCode
        /// </summary>
        public event EventHandler<StateMachineEventArgs> StateMachineEvent
        {
            // Subscribers are attached straight to the inner state machine's event; this class
            // keeps no handler list of its own.
            add { _stateMachine.StateMachineEvent += value; }
            remove { _stateMachine.StateMachineEvent -= value; }
        }

        /// <summary>
        /// Identity of this instance, taken from the state machine. OnCodeInput ignores input
        /// events that carry another id, and every output command is tagged with it, so several
        /// instances can share one input and one output.
        /// </summary>
        public Guid InstanceId
        {
            get { return _stateMachine.InstanceId; }
        }

        /// <summary>
        /// Связывание с контролом для вывода информации
        /// </summary>
        /// <exception cref="ObjectDisposedException"></exception>
        public void Start()
        {
            _stateMachine.Start();
        }

        /// <summary>
        /// Закрыть связь с контролом для управления и вывода информации
        /// </summary>
        /// <exception cref="ObjectDisposedException"></exception>
        public void Stop()
        {
            _stateMachine.Stop();
        }

        /// <summary>
        /// Состояние ожидания (Idle)
        /// </summary>
        private const string StateIdleName = "StateIdle";

        /// <summary>
        /// Состояние введён код объекта работы с инвентарём
        /// </summary>
        private const string StateInvCodeEnteredName = "StateInvCodeEnteredName";


        /// <summary>
        /// Состояние подготовки к открытию нового заказа
        /// </summary>
        private const string StatePrepareOrderName = "StatePrepareOrder";

        /// <summary>
        /// Состояние открытого заказа
        /// </summary>
        private const string StateOpenedOrderName = "StateOpenedOrder";

        /// <summary>
        /// Состояние ожидания кассира
        /// </summary>
        private const string StateWaitForCashierName = "StateWaitForCashier";

        /// <summary>
        /// Состояние закрытия заказа.
        /// Оплата счета и внесение изменений во внутреннюю БД согласно заказу 
        /// </summary>
        private const string StateCloseOrderName = "StateCloseOrder";

        /// <summary>
        /// Флаг, говорящий о необходимости закрытия заказа для текущего состояния
        /// </summary>
        private bool _orderCloseFlag;

        /// <summary>
        /// Карта: Id абонемента -> сумма на абонементе до проведения операции
        /// </summary>
        private Dictionary<int, decimal> _abonementsBefore;

        /// <summary>
        /// Source of the current time. It stamps _orderCxt.Time when an order is prepared,
        /// validated for closing or rebuilt, and anchors the price examples; PledgesReport compares
        /// pledge details with _orderCxt.Time by exact equality.
        /// </summary>
        private readonly ITimeService _currentTimeProvider;

        #endregion

        #region Local state vars

        /// <summary>
        /// [idle]
        /// </summary>
        private MainLogicMessage _codeProcessResult;

        /// <summary>
        /// [idle], [cli code entered]
        /// </summary>
        private SuperAccount _storeClient;

        /// <summary>
        /// [idle]
        /// </summary>
        private Card _cardStore;

        /// <summary>
        /// [idle_inv, invcodeentered]
        /// </summary>
        private Inventory _inventoryStore;

        /// <summary>
        /// Inventory group found by the last parsed code; ProcessInventoryGroupCode adds it to the
        /// opened order. Every scan overwrites it and InitStateObjectsToNull clears it.
        /// </summary>
        private InventoryGroup _inventoryGroupStore;

        /// <summary>
        /// [idle]
        /// </summary>
        private CodeTypes _storeCodeType;

        /// <summary>
        /// [idle]
        /// </summary>
        private DiscountType _storeDiscountType;

        /// <summary>
        /// [client selected, order opened]
        /// </summary>
        private CurrentOrderContext _orderCxt;

        /// <summary>
        /// Organisation context built by CreateProcatContext from MainSaId, ServiceCode and
        /// GeographyId. GetTriggerByCodeType reads its Organisation for every scanned code, so the
        /// idle entry action, which creates it, has to have run before codes are handled.
        /// </summary>
        private ProcatContext _procatCxt;
        /// <summary>
        /// Reservation order found by the last parsed code; ProcessReservationOrder() consumes it
        /// and sets it back to null.
        /// </summary>
        private ReservationOrder _reservationOrder;

        #endregion

        /// <summary>
        /// When false, IsSameClientCard accepts any client card without looking at it; when true,
        /// the scanned code must equal the code of a card held by _storeClient.
        /// </summary>
        private readonly bool IsNeedCloseOrderSameClientCard;

        #region ctor
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="provider">Объект провайдера сервиса</param>
        public ProcatMainLogicCode(IServiceProvider provider)
        {
            // The three collaborators are fetched from the provider by interface type. The casts
            // throw InvalidCastException if a registered service has another type; an unregistered
            // one yields null from GetService and fails only when first used.
            _input = (IProcatMainLogicInput) provider.GetService(typeof(IProcatMainLogicInput));
            _output = (IProcatMainLogicOutput)provider.GetService(typeof(IProcatMainLogicOutput));
            _currentTimeProvider = (ITimeService)provider.GetService(typeof(ITimeService));
            // The state table is built before the machine exists, but its actions are lambdas and
            // method groups bound to this instance, so they read _stateMachine and the other
            // fields only when they run.
            var states = GenStateList();
            _stateMachine = new ActiveStateMachine(states, 16);
        }

        #endregion

        /// <summary>
        /// Stores the values that CreateProcatContext reads, initializes the machine, and
        /// subscribes to code input last so codes are only handled after that. Calling it twice
        /// without Deinitialize adds the handler twice, and each code would then be queued twice.
        /// </summary>
        public void Initialize(int orgSaId, string defaultSpCode, int geographyId)
        {
            MainSaId = orgSaId;
            ServiceCode = defaultSpCode;
            GeographyId = geographyId;
            _stateMachine.Initialize();
            _input.CodeInput += OnCodeInput;
        }

        /// <summary>
        /// Only removes the input subscription; the machine keeps running until Stop is called.
        /// </summary>
        public void Deinitialize()
        {
            _input.CodeInput -= OnCodeInput;
        }

        /// <summary>
        /// Handles every code event on the shared input. Parsing happens here, before the trigger
        /// is queued, and fills the store fields; the trigger is only queued, so the matching state
        /// action runs later and reads Code and those fields.
        /// </summary>
        void OnCodeInput(object o, ExternalStringEventArgs args)
        {
            if (InstanceId != args.InstanceId)
                return;
            // Leading and trailing whitespace is stripped, so the command comparison and Code see
            // the bare code.
            var code = args.Data.Trim();
            Trigger trg = GetTriggerByCodeType(code);

            Code = code;
            if (trg != null)
                _stateMachine.TriggerQueue.Add(trg);
        }

        Trigger GetTriggerByCodeType(string code)
        {
            // Контекст Суперсчета точки
            var spSa = _procatCxt.Organisation;
            // Контекст Суперсчета клиента
            var orderCliSa = _orderCxt == null ? null : _orderCxt.Client;
            // The parser is given the organisation and, while an order context exists, its client;
            // outside an order the client argument is null.
            var parseResult = ScanCodeParser.Parse(code, spSa, orderCliSa);

            // Every parse overwrites all store fields, nulls included, even when the current state
            // will ignore the resulting trigger.
            _storeCodeType = parseResult.CodeTypes;
            _cardStore = parseResult.Card;
            _inventoryStore = parseResult.Inv;
            _inventoryGroupStore = parseResult.InvG;
            SelProcatService = parseResult.Sp;
            _reservationOrder = parseResult.ReservationOrder;

            // The card's owner becomes the candidate client and any code that is not a card clears
            // it. StatePrepareOrderInit builds the order context for this value, and
            // IsSameClientCard searches its cards.
            _storeClient = _cardStore == null ? null : _cardStore.Owner;

            // The override changes _storeCodeType and parseResult.CodeTypes, so it decides the
            // trigger only on the single-type path below; when the parser reported several types,
            // CodeTypesArr and the state's priorities decide instead.
            if (code == CommandCashierAllow)
            {
                _storeCodeType = CodeTypes.CommandCashierAllow;
                parseResult.CodeTypes = CodeTypes.CommandCashierAllow;
            }

            string codeTypesAsString;
            // Several candidate types are resolved with the current state's PreferredTriggerOrder:
            // the join keeps the priorities whose name matches a candidate and the lowest key
            // wins. Example: in idle a code parsed as both Inventory and Client matches keys 2 and
            // 1, so the trigger is Client; in the opened order the same code yields Inventory,
            // whose key there is 1.
            if (parseResult.CodeTypesArr.Length > 1)
            {
                var currentState = _stateMachine.CurrentState;
                codeTypesAsString = currentState.PreferredTriggerOrder
                    .Join(parseResult.CodeTypesArr, to => to.Value, ct => ct.ToString(), (to, ct)=>new {to, ct})
                    .OrderBy(a => a.to.Key)
                    .Select(a => a.to.Value)
                    .FirstOrDefault();
                // No priority matched any candidate, which is the case in every state for which
                // GenStateList adds no priorities (inventory code entered, prepare order, wait for
                // cashier, close order) and for candidate types left out of the lists. The
                // exception leaves OnCodeInput before anything is queued and before Code is
                // updated.
                if (codeTypesAsString == null)
                    throw new InvalidOperationException("[ProcatMainLogicCode] : Не заданы необходимые приоритеты триггеров для состояния " + currentState.StateName);
            }
            else
                codeTypesAsString = parseResult.CodeTypes.ToString();
            
            // The trigger name is the code type's enum name, the same string the code-type
            // transitions in GenStateList are registered under through CodeTypes.X.ToString().
            return new Trigger(codeTypesAsString);
        }

        #region свойства
        /// <summary>
        /// Organisation super account id passed to every new ProcatContext.
        /// </summary>
        public int MainSaId { get; set; }

        /// <summary>
        /// Код сервиса по умолчанию
        /// </summary>
        public string ServiceCode { get; set; }

        /// <summary>
        /// Обязательность залога
        /// </summary>
        public bool IsPledgeRequied { get; set; }

        /// <summary>
        /// Предел выдачи - (0 нет предела)
        /// </summary>
        public int GiveoutLimit { get; set; }

        /// <summary>
        /// Passed to every new ProcatContext together with MainSaId and ServiceCode.
        /// </summary>
        public int GeographyId { get; set; }

        /// <summary>
        /// When false, the wait-for-cashier state is left at once, and CalcCashierCall throws if
        /// the client cannot cover the pay part even with overdraft.
        /// </summary>
        public bool IsCashierWaitingAllowed { get; set; }

        /// <summary>
        /// Last trimmed code; shown in wrong-code messages and matched by IsSameClientCard.
        /// InitStateObjectsToNull sets it to null.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// NoAccess forbids opening an order without a required pledge and rejects the manual
        /// pledge command; EnabledAll takes and returns pledges automatically around closing and
        /// lifts the closing check; any other value keeps pledges manual and enforces them at
        /// closing.
        /// </summary>
        public StoredPledgesWorkAccess StoredPledgesAccess { get; set; }

        /// <summary>
        /// Service point parsed from the last code. ProcessOperatorCode copies it into the order,
        /// and a set service point is what lets a later client or discount card request closing.
        /// </summary>
        public ProcatService SelProcatService { get; set; }

        #endregion

        #region state list

        /// <summary>
        /// Builds the six states and their transitions. A transition fires on a trigger name:
        /// either a CodeTypes name queued by OnCodeInput, or an internal name such as OnOrderOpen
        /// or OnIdle queued by DoTransition from an action. Entry actions do the work of a state
        /// and usually end by queuing the trigger that leaves it.
        /// </summary>
        Dictionary<string, State> GenStateList()
        {
            // Makes an action that raises a state machine notification with the given name and an
            // empty payload; the idle self-loops use it so listeners learn which kind of code was
            // rejected.
            Func<string, StateMachineAction> SrargetStateNotifySync = (notifySyncName) =>
            {
                return new StateMachineAction("NotifySync", () => _stateMachine.RaiseStateMachineNotification(notifySyncName, ""));
            };
            // Same as above with the fixed name NotifySync; the wait-for-cashier message loop uses
            // it.
            Func<StateMachineAction> targetStateNotifySyncNextState = () =>
            {
                return new StateMachineAction("NotifySync", () => _stateMachine.RaiseStateMachineNotification("NotifySync", ""));
            };

            // A client card in idle runs IdleEventSuperAccount during the transition and then
            // enters prepare order, whose entry action opens an order for _storeClient.
            var idleClientCard = new Transition("TransitionClientCardCodeEntered", StateIdleName, StatePrepareOrderName, null, new List<StateMachineAction>{new StateMachineAction("",IdleEventSuperAccount)}, CodeTypes.Client.ToString());
            // An inventory code in idle runs IdleEventInventory, which shows the inventory info or
            // finds the owning client and queues the trigger that leaves the
            // inventory-code-entered state.
            var idleInvCode = new Transition("TransitionInvCodeEntered", StateIdleName, StateInvCodeEnteredName, null, new List<StateMachineAction>{new StateMachineAction("",IdleEventInventory)}, CodeTypes.Inventory.ToString());
            // This and the following self-loops keep idle for every code type that cannot start an
            // order: each reports a wrong-code message through IdleEventUnknown and raises a
            // notification named after the case.
            var idleInvGroup = new Transition("TransitionInvGCodeEntered", StateIdleName, StateIdleName, null, new List<StateMachineAction>{new StateMachineAction("",IdleEventUnknown),SrargetStateNotifySync("state idle inventory group")}, CodeTypes.InventoryGroup.ToString());
            var idleUnknown = new Transition("TransitionUnknownCodeEntered", StateIdleName, StateIdleName, null, new List<StateMachineAction>{new StateMachineAction("",IdleEventUnknown),SrargetStateNotifySync("state idle unknown code")}, CodeTypes.Unknown.ToString());
            var idleOrgCard = new Transition("TransitionOrgCard", StateIdleName, StateIdleName, null, new List<StateMachineAction>{new StateMachineAction("",IdleEventUnknown),SrargetStateNotifySync("state idle org card")}, CodeTypes.OrganizationCard.ToString());
            var idleStoredPledge = new Transition("TransitionStoredPledge", StateIdleName, StateIdleName, null, new List<StateMachineAction>{new StateMachineAction("",IdleEventUnknown),SrargetStateNotifySync("state idle stored pledge")}, CodeTypes.CommandStoredPledge.ToString());
            var idleReservationOrder = new Transition("TransitionReservationOrder", StateIdleName, StateIdleName, null, new List<StateMachineAction>{new StateMachineAction("",IdleEventUnknown),SrargetStateNotifySync("state idle stored pledge")}, CodeTypes.ReservationOrder.ToString());
            var idleOperator = new Transition("TransitionOperator", StateIdleName, StateIdleName, null, new List<StateMachineAction>{new StateMachineAction("",IdleEventUnknown),SrargetStateNotifySync("state idle Operator")}, CodeTypes.Operator.ToString());
            var idleDiscountCard = new Transition("TransitionDiscountCard", StateIdleName, StateIdleName, null, new List<StateMachineAction>{new StateMachineAction("",IdleEventUnknown),SrargetStateNotifySync("state idle DiscountCard")}, CodeTypes.DiscountCard.ToString());
            var idleStuffCard = new Transition("TransitionStuffCard", StateIdleName, StateIdleName, null, new List<StateMachineAction>{new StateMachineAction("",IdleEventUnknown),SrargetStateNotifySync("state idle StuffCard")}, CodeTypes.StuffCard.ToString());
            var idleCommandCancel = new Transition("TransitionCommandCancel", StateIdleName, StateIdleName, null, new List<StateMachineAction>{new StateMachineAction("",IdleEventUnknown),SrargetStateNotifySync("state idle CommandCancel")}, CodeTypes.CommandCancel.ToString());
            var idleCashierAllow = new Transition("TransitionCommandCashierAllow", StateIdleName, StateIdleName, null, new List<StateMachineAction>{new StateMachineAction("",IdleEventUnknown),SrargetStateNotifySync("state idle CommandCashierAllow")}, CodeTypes.CommandCashierAllow.ToString());

            // Idle's entry action hides the order, prints the message left by the previous state
            // and clears the order data; its transition table covers each code type named in this
            // file.
            var stateIdle =
                new State(StateIdleName,
                    new Dictionary<string, Transition>
                        {
                            { idleClientCard.Name, idleClientCard },
                            { idleOrgCard.Name, idleOrgCard },
                            { idleInvCode.Name, idleInvCode },
                            { idleStoredPledge.Name, idleStoredPledge },
                            { idleReservationOrder.Name, idleReservationOrder },
                            { idleInvGroup.Name, idleInvGroup },
                            { idleUnknown.Name, idleUnknown },
                            { idleOperator.Name, idleOperator },
                            { idleDiscountCard.Name, idleDiscountCard },
                            { idleStuffCard.Name, idleStuffCard },
                            { idleCommandCancel.Name, idleCommandCancel },
                            { idleCashierAllow.Name, idleCashierAllow }
                        }, new List<StateMachineAction>{new StateMachineAction("IdleInit", CodeActivityIdleInitExecuteCode)}, null, true, true);

            // Priority used by GetTriggerByCodeType when a code has several types; a lower key
            // wins, so in idle a code that is both a client card and inventory opens an order for
            // the client.
            stateIdle.PreferredTriggerOrder.Add(1, CodeTypes.Client.ToString());
            stateIdle.PreferredTriggerOrder.Add(2, CodeTypes.Inventory.ToString());
            stateIdle.PreferredTriggerOrder.Add(3, CodeTypes.InventoryGroup.ToString());
            stateIdle.PreferredTriggerOrder.Add(4, CodeTypes.Operator.ToString());
            stateIdle.PreferredTriggerOrder.Add(5, CodeTypes.DiscountCard.ToString());

            // Queued by ProcessIfInventoryCode when the scanned inventory is held by a client with
            // a card; IdleEventSuperAccount2 then takes that card's owner as the client before
            // prepare order opens the order.
            var invCodeOwnerClient = new Transition("TransitionInventoryCodeOwnerClient", StateInvCodeEnteredName, StatePrepareOrderName, null, 
                new List<StateMachineAction>{
                    new StateMachineAction("", IdleEventSuperAccount2)
                }, "OnInventoryCodeOwnerClient");
            // Inventory held by the organisation: its info was already shown, so this goes back to
            // idle with no action.
            var invCodeOwnerOrg = new Transition("TransitionInventoryCodeOwnerOrg", StateInvCodeEnteredName, StateIdleName, null, null, "OnInventoryCodeOwnerOrg");
            // No entry actions and no code-type transitions: the state is left only through the
            // internal trigger that IdleEventInventory queued during the transition into it.
            var stateInvCodeEntered = new State(StateInvCodeEnteredName, 
                new Dictionary<string, Transition>
                    {
                        { invCodeOwnerClient.Name, invCodeOwnerClient },
                        { invCodeOwnerOrg.Name, invCodeOwnerOrg }
                    },
                new List<StateMachineAction>(),
                null, false, false);

            // Exits chosen by StatePrepareOrderInit and CheckClientOnPrepareOrderExecuteCode:
            // OnOrderOpen on success, while the other three return to idle, whose entry action
            // prints the reason.
            var prepareOpenOrder = new Transition("TransitionOpenOrder", StatePrepareOrderName, StateOpenedOrderName, "OnOrderOpen");
            var prepareClientBlocked = new Transition("TransitionClientBlocked", StatePrepareOrderName, StateIdleName, "OnClientBlocked");
            var prepareDenyPledge = new Transition("TransitionDenyPledge", StatePrepareOrderName, StateIdleName, "OnDenyOpenOrderByPledge");
            var prepareGeneralError = new Transition("TransitionGeneralError", StatePrepareOrderName, StateIdleName, "OnGeneralError");
            // The entry action does the whole preparation and always queues one of the four exits
            // above.
            var stateOrderPrepare = new State(StatePrepareOrderName, new Dictionary<string, Transition>
                {
                    { prepareOpenOrder.Name, prepareOpenOrder },
                    { prepareClientBlocked.Name, prepareClientBlocked },
                    { prepareDenyPledge.Name, prepareDenyPledge },
                    { prepareGeneralError.Name, prepareGeneralError }
                },
                new List<StateMachineAction>{new StateMachineAction("StatePrepareOrderInit", StatePrepareOrderInit)}, null, false, false);

            // A cancel code in an opened order returns to idle; idle's entry drops _orderCxt, so
            // nothing pending is kept.
            var openedCancel = new Transition("TransitionCancel", StateOpenedOrderName, StateIdleName, null,
                new List<StateMachineAction>
                    {
                        new StateMachineAction("", ProcessCancelOrderCode)
                    }, CodeTypes.CommandCancel.ToString());
            // Every code-type handler in the opened order is wrapped in
            // CodeFaultHandlersSeqSubstituteExec: the close flag is cleared, the handler runs, the
            // order is closed if the handler set the flag, and any exception rebuilds the order
            // context and reports the error instead of propagating.
            var openedInventory = new Transition("TransitionInventory", StateOpenedOrderName, StateOpenedOrderName, null,
                new List<StateMachineAction>
                    {
                        new StateMachineAction("", 
                            () => CodeFaultHandlersSeqSubstituteExec(ProcessInventoryCode))
                    }, CodeTypes.Inventory.ToString());
            var openedInventoryGroup = new Transition("TransitionInventoryGroup", StateOpenedOrderName, StateOpenedOrderName, null,
                new List<StateMachineAction>
                    {
                        new StateMachineAction("", () => CodeFaultHandlersSeqSubstituteExec(ProcessInventoryGroupCode))
                    }, CodeTypes.InventoryGroup.ToString());
            var openedClientCard = new Transition("TransitionClientCard", StateOpenedOrderName, StateOpenedOrderName, null,
                new List<StateMachineAction>
                    {
                        new StateMachineAction("", () => CodeFaultHandlersSeqSubstituteExec(ProcessClientCodeInput))
                    }, CodeTypes.Client.ToString());
            var openedOperatorCard = new Transition("TransitionOperatorCard", StateOpenedOrderName, StateOpenedOrderName, null,
                new List<StateMachineAction>
                    {
                        new StateMachineAction("", () => CodeFaultHandlersSeqSubstituteExec(ProcessOperatorCode))
                    }, CodeTypes.Operator.ToString());
            var openedDiscountCard = new Transition("TransitionDiscountCard", StateOpenedOrderName, StateOpenedOrderName, null,
                new List<StateMachineAction>
                    {
                        new StateMachineAction("", () => CodeFaultHandlersSeqSubstituteExec(ProcessDiscountCard))
                    }, CodeTypes.DiscountCard.ToString());
            // Organisation, unknown, StuffCard and cashier-allow codes are only reported as
            // invalid in an opened order; with the flag cleared, the wrapper then just prints and
            // queues OnShowMessage.
            var openedOrgCard = new Transition("TransitionOrgCard", StateOpenedOrderName, StateOpenedOrderName, null,
                new List<StateMachineAction>
                    {
                        new StateMachineAction("",
                                               () =>
                                               CodeFaultHandlersSeqSubstituteExec(
                                                   ProcessInvalidCode))
                    }, CodeTypes.OrganizationCard.ToString());
            var openedUnknownCode = new Transition("TransitionUnknownCode", StateOpenedOrderName, StateOpenedOrderName, null,
                new List<StateMachineAction>
                    {
                        new StateMachineAction("",
                                               () =>
                                               CodeFaultHandlersSeqSubstituteExec(
                                                   ProcessInvalidCode))
                    }, CodeTypes.Unknown.ToString());
            // The pledge command toggles a stored pledge for the order's client through
            // ManageStoredPledgeManual.
            var openedStoredPledgeManual = new Transition("TransitionStoredPledgeManual", StateOpenedOrderName, StateOpenedOrderName, null,
                new List<StateMachineAction>
                    {
                        new StateMachineAction("",
                                               () =>
                                               CodeFaultHandlersSeqSubstituteExec(ManageStoredPledgeManual))
                    }, CodeTypes.CommandStoredPledge.ToString());
            // Queued by ProcessIfNeedOrderCloseExecuteCode once the order has been processed into
            // OrderStack and the cashier call decided.
            var openedToWaitForCashier = new Transition("TransitionToWaitForCashier", StateOpenedOrderName, StateWaitForCashierName, "OnNeedOrderClose");
            // Self-loop queued after each handled code so listeners are notified that a message
            // was produced.
            var openedShowMessage = new Transition("TransitionShowMessage", StateOpenedOrderName, StateOpenedOrderName, null,
                           new List<StateMachineAction>
                               {
                                   // показ сообщения
                                   SrargetStateNotifySync("TransitionShowMessage")
                               }, "OnShowMessage");
            var openedReservationOrder = new Transition("TransitionReservationOrder", StateOpenedOrderName, StateOpenedOrderName, null,
                new List<StateMachineAction>
                    {
                        new StateMachineAction("", () => CodeFaultHandlersSeqSubstituteExec(ProcessReservationOrder))
                    }, CodeTypes.ReservationOrder.ToString());
            // Reached when the recovery path of CodeFaultHandlersSeqSubstituteExec itself fails;
            // going to idle discards the order.
            var openedToIdle = new Transition("TransitionToIdle", StateOpenedOrderName, StateIdleName, "OnIdle");
            var openedStuffCard = new Transition("TransitionStuffcard", StateOpenedOrderName, StateOpenedOrderName, null,
                new List<StateMachineAction>
                    {
                        new StateMachineAction("", () => CodeFaultHandlersSeqSubstituteExec(ProcessInvalidCode))
                    }, CodeTypes.StuffCard.ToString());
            var openedCashierAllow = new Transition("TransitionCommandCashierAllow", StateOpenedOrderName, StateOpenedOrderName, null, 
                new List<StateMachineAction>
                    {
                        new StateMachineAction("", () => CodeFaultHandlersSeqSubstituteExec(ProcessInvalidCode))
                    }, CodeTypes.CommandCashierAllow.ToString());

            var idleOrderOpenedTransitions = new Dictionary<string, Transition>
                {
                    { openedInventory.Name, openedInventory },
                    { openedInventoryGroup.Name, openedInventoryGroup },
                    { openedReservationOrder.Name, openedReservationOrder },
                    { openedClientCard.Name, openedClientCard },
                    { openedOperatorCard.Name, openedOperatorCard },
                    { openedOrgCard.Name, openedOrgCard },
                    { openedDiscountCard.Name, openedDiscountCard },
                    { openedStoredPledgeManual.Name, openedStoredPledgeManual },
                    { openedCancel.Name, openedCancel },
                    { openedToWaitForCashier.Name, openedToWaitForCashier },
                    { openedShowMessage.Name, openedShowMessage },
                    { openedToIdle.Name, openedToIdle },
                    { openedUnknownCode.Name, openedUnknownCode },
                    { openedStuffCard.Name, openedStuffCard },
                    { openedCashierAllow.Name, openedCashierAllow }
                };
            // Entering the opened order prints whatever message was accumulated on the way in,
            // such as the order-opened text or a cashier cancel notice.
            var stateOrderOpened = new State(StateOpenedOrderName, idleOrderOpenedTransitions,
                                             new List<StateMachineAction>
                                                 {
                                                     new StateMachineAction("", CodePrintMessageExecuteCode)
                                                 }, null, false, true);
            
            // In an opened order inventory outranks a client card, so an ambiguous code is added
            // to the order rather than taken as a closing client card.
            stateOrderOpened.PreferredTriggerOrder.Add(1, CodeTypes.Inventory.ToString());
            stateOrderOpened.PreferredTriggerOrder.Add(2, CodeTypes.InventoryGroup.ToString());
            stateOrderOpened.PreferredTriggerOrder.Add(3, CodeTypes.Client.ToString());
            stateOrderOpened.PreferredTriggerOrder.Add(4, CodeTypes.Operator.ToString());
            stateOrderOpened.PreferredTriggerOrder.Add(5, CodeTypes.DiscountCard.ToString());
            
            // Wait-for-cashier exits: OnNoNeedCashierWait from the entry action goes straight to
            // closing, a cashier-allow code goes to closing, and a cancel code rebuilds the order
            // and goes back to the opened order.
            var waitNoNeedWait = new Transition("TransitionNoNeedWait", StateWaitForCashierName, StateCloseOrderName, "OnNoNeedCashierWait");
            var waitShowMessage = new Transition("TransitionShowMessage", StateWaitForCashierName, StateWaitForCashierName, null,
                           new List<StateMachineAction> {targetStateNotifySyncNextState()}, "OnShowMessage");
            var waitOnCancel = new Transition("TransitionOnCancel", StateWaitForCashierName, StateOpenedOrderName, null,
                           new List<StateMachineAction>
                               {
                                   new StateMachineAction("", CashierCommandCancel)
                               }, CodeTypes.CommandCancel.ToString());
            // The trigger string equals CodeTypes.CommandCashierAllow.ToString(), so scanning the
            // CASHIER_ALLOW command, which GetTriggerByCodeType forces to that type when it is the
            // only type parsed, fires this transition.
            var waitCashierAllow = new Transition("TransitionCashierAllow", StateWaitForCashierName, StateCloseOrderName, "CommandCashierAllow");
            var stateWaitForCashier = new State(StateWaitForCashierName, new Dictionary<string, Transition>
                {
                    { waitNoNeedWait.Name, waitNoNeedWait },
                    { waitShowMessage.Name, waitShowMessage },
                    { waitOnCancel.Name, waitOnCancel },
                    { waitCashierAllow.Name, waitCashierAllow }
                },
                new List<StateMachineAction> { new StateMachineAction("initState", InitStateWaitForCashierExecuteCode) }, new List<StateMachineAction>(), false, false
                                                 );
            // Closing has one exit: DoSequenceAfterOrder queues OnIdle on every path after trying
            // the transactions.
            var closeToIdle = new Transition("TransitionToIdle", StateCloseOrderName, StateIdleName, "OnIdle");
            var stateClosingOrder = new State(StateCloseOrderName, new Dictionary<string, Transition>
                {
                    { closeToIdle.Name, closeToIdle }
                },
                new List<StateMachineAction> { new StateMachineAction("closeOrderInit", DoSequenceAfterOrder) }, null, false, false
                                              );
            // The keys must equal the state names used as transition endpoints above.
            return
                new Dictionary<string, State>
                    {
                        { StateIdleName, stateIdle },
                        { StateInvCodeEnteredName, stateInvCodeEntered },
                        {StatePrepareOrderName, stateOrderPrepare},
                        {StateOpenedOrderName, stateOrderOpened},
                        {StateWaitForCashierName, stateWaitForCashier},
                        {StateCloseOrderName, stateClosingOrder}
                    };
        }

        #endregion

        /// <summary>
        /// Queues an internal trigger; the state does not change at once, so code after the call
        /// still runs inside the current action, which is why callers return right after queuing.
        /// </summary>
        private void DoTransition(string trigger)
        {
            _stateMachine.TriggerQueue.Add(new Trigger(trigger));
        }

        private string CurrentStateName
        {
            get { return _stateMachine.CurrentState.StateName; }
        }

        /// <summary>
        /// Warning when the client's money, read after the transactions, is negative, otherwise
        /// Information. Example: an amount of -50 gives Warning, while 0, a missing ClientMoney or
        /// no order context gives Information.
        /// </summary>
        MainLogicMessage.MessageTypes MsgOrderCloseMessageType
        {
            get
            {
                var messageType = MainLogicMessage.MessageTypes.Information;
                if (_orderCxt == null)
                    return messageType;
                if (_orderCxt.ClientMoney != null)
                {
                    if (_orderCxt.ClientMoney.Amount < 0)
                        messageType = MainLogicMessage.MessageTypes.Warning;
                }
                return messageType;
            }
        }

        /// <summary>
        /// Text for the authorised context display: null without a context, the organisation name
        /// alone when there is no default service point, otherwise the organisation and service
        /// point names.
        /// </summary>
        string MsgAuthContext
        {
            get
            {
                if (_procatCxt == null)
                    return null;
                if (_procatCxt.DefaultSp == null)
                    return string.Format(Belvinix.Core.Properties.Resources.ProcatMainLogic_MsgAuthContext_Org, _procatCxt.Organisation.Name);
                return string.Format(Belvinix.Core.Properties.Resources.ProcatMainLogic_MsgAuthContext_OrgAndServicePoint, _procatCxt.Organisation.Name, _procatCxt.DefaultSp.Name);
            }
        }

        /// <summary>
        /// Отчет о взятых и возвращенных залогах
        /// </summary>
        /// <returns></returns>
        string PledgesReport
        {
            get
            {
                if (_orderCxt == null)
                    return string.Empty;
                // The money pledge is looked up among the client's stocks in the currency of
                // ClientMoney; with none, both sums stay 0 and only abonement lines can appear.
                var pledge = MoneyPledge.Find(_orderCxt.Client.AccountStocks, _orderCxt.ClientMoney.Currency);
                decimal getPledge; // взятый залог
                decimal returnPledge;  // сданный залог
                if (pledge == null)
                {
                    getPledge = 0;
                    returnPledge = 0;
                }
                else
                {
                    // Only details stamped exactly at _orderCxt.Time count, so earlier pledges are
                    // left out. Example: details of 100 given out and 40 returned at that time
                    // give a taken line of 100 and a returned line of 40; a detail given out at
                    // that time and already returned counts only as returned, and only if returned
                    // at that time.
                    returnPledge = pledge.Details.Where(detail => 
                        detail.ReturnTime.HasValue && 
                        detail.ReturnTime == _orderCxt.Time).Sum(detail => detail.Amount);
                    getPledge = pledge.Details.Where(detail => 
                        !detail.ReturnTime.HasValue && 
                        detail.GiveOutTime == _orderCxt.Time).Sum(detail => detail.Amount);
                }
                var pledgeDescriptions = new StringBuilder();
                if (getPledge > 0)
                {
                    pledgeDescriptions.AppendFormat(Belvinix.Core.Properties.Resources.ProcatMainLogic_PledgesReport_PledgeTaken, getPledge);
                    pledgeDescriptions.AppendLine();
                }
                if (returnPledge > 0)
                {
                    pledgeDescriptions.AppendFormat(Belvinix.Core.Properties.Resources.ProcatMainLogic_PledgesReport_PledgeReturned, returnPledge);
                    pledgeDescriptions.AppendLine();
                }
                // _abonementsBefore is filled by SetValidSaInOrder before processing, and each
                // abonement whose amount changed reports the difference. Example: 10 before and 7
                // now reports 3 used; abonements missing from the snapshot are skipped.
                if (_abonementsBefore != null)
                {
                    var abonments = from ab in _orderCxt.Client.AccountStocks
                                    where ab is Abonement
                                    select (Abonement) ab;
                    foreach (var ab in abonments)
                    {
                        decimal oldAmmount;
                        if (_abonementsBefore.TryGetValue(ab.Id, out oldAmmount) && oldAmmount != ab.Amount)
                        {
                            pledgeDescriptions.AppendFormat(Belvinix.Core.Properties.Resources.ProcatMainLogic_PledgesReport_AbonementUsed, ab.AbonementType.Name,
                                                            oldAmmount - ab.Amount);
                            pledgeDescriptions.AppendLine();
                        }
                    }
                }
                return pledgeDescriptions.ToString();
            }
        }

        /// <summary>
        /// True when the last discount card lookup found a discount type.
        /// </summary>
        bool IsDiscountExists()
        {
            return _storeDiscountType != null;
        }

        static bool IsSpKnown(ProcatService procatService)
        {
            return procatService != null;
        }

        /// <summary>
        /// True only for a new order (IsCreatingOrder) whose client holds no stored pledge and that
        /// has at least one pending change; isModified holds true when PendingChanges is empty.
        /// Once past the first check it also records the outcome in WasAutoStoredPledgeGet, so a
        /// held pledge leaves that flag untouched.
        /// </summary>
        static bool IsNeedAutoStoredPledgeGet(CurrentOrderContext orderContext)
        {
            var isNewOrder = orderContext.IsCreatingOrder;
            var isPledgeExist = StoredPledgeController.IsGot(orderContext.Client);
            var isModified = orderContext.PendingChanges.Count == 0;

            if (isPledgeExist || isModified)
                return false;
            orderContext.WasAutoStoredPledgeGet = isNewOrder;
            return isNewOrder;
        }

        /// <summary>
        /// With pending changes the pledge is due for return only when FindOpenedOrder finds no
        /// opened order for the client; without pending changes it is due whenever one is held.
        /// </summary>
        static bool IsNeedAutoStoredPledgeReturn(CurrentOrderContext orderCxt)
        {
            var isNoActiveOrders = ProcessOrder.FindOpenedOrder(orderCxt.Client) == null;
            var isModified = orderCxt.PendingChanges.Count > 0;
            var isPledgeExist = StoredPledgeController.IsGot(orderCxt.Client);
            var isReturn = isModified ? isNoActiveOrders : isPledgeExist;
            return isReturn;
        }
        #region State actions

        /// <summary>
        /// [IdleInventoryCodeEnteredState]
        /// </summary>
        void StatePrepareOrderInit()
        {
            // Entry of prepare order. InitStateObjectsToNull keeps _storeClient, the client chosen
            // in idle, then a fresh organisation context and an order context for that client are
            // built and stamped with the current time. CheckClientOnPrepareOrderExecuteCode queues
            // one of the exits; any exception instead clears the stores, replaces the message with
            // the error text and queues OnGeneralError.
            try
            {
                InitStateObjectsToNull();
                CreateProcatContext();
                _orderCxt = new CurrentOrderContext(_procatCxt, _storeClient);
                _orderCxt.Time = _currentTimeProvider.GetTime();
                CheckClientOnPrepareOrderExecuteCode();
            } catch(Exception e)
            {
                InitStateObjectsToNull();
                _codeProcessResult = WriteMessage.MakeAction(e.Message, e.Message, null, MainLogicMessage.MessageTypes.Error, _codeProcessResult, WriteMessage.MsgActions.Set);
                DoTransition("OnGeneralError");
            }
        }

        void CheckClientOnPrepareOrderExecuteCode()
        {
            // Клиент заблокирован?
            if (_orderCxt.Client.IsBlocked)
            {
                // A blocked client gets the block reason appended and goes back to idle, where the
                // message is printed.
                _codeProcessResult = WriteMessage.MakeAction(Belvinix.Core.Properties.Resources.ProcatMainLogic_CodeMsgClientBlockedExecuteCode, _orderCxt.Client.BlockReason,
                    null, MainLogicMessage.MessageTypes.Error, _codeProcessResult, WriteMessage.MsgActions.Append);
                DoTransition("OnClientBlocked");
                return;
            }

            // Неблокирован
            if (_orderCxt.Client.IsBlocked)
                throw new InvalidOperationException("Такого не должно быть!"); // уверен что тут уже не заблокирован

            bool isPledgeDenied;

            // Under NoAccess the manual pledge command is rejected and no automatic pledge is
            // taken, so a missing required pledge stops the order from opening; other modes open
            // it and only warn below.
            if (StoredPledgesAccess == StoredPledgesWorkAccess.NoAccess)
                isPledgeDenied = IsNoPledge();
            else
                isPledgeDenied = false;

            if (isPledgeDenied)
            {
                _codeProcessResult = WriteMessage.MakeAction(Belvinix.Core.Properties.Resources.ProcatMainLogic_StoredPledgeNotTaken, MainLogicMessage.MessageTypes.Error, _codeProcessResult, WriteMessage.MsgActions.Append);
                DoTransition("OnDenyOpenOrderByPledge");
                return;
            }

            if (isPledgeDenied)
                throw new InvalidOperationException("Такого не должно быть!");

            // Order and client info are shown before OnOrderOpen is queued; the appended messages
            // are printed by the opened order's entry action.
            _output.CommandShowOrder(InstanceId, _orderCxt.ShowOrderPack);
            _output.CommandShowClientInfo(InstanceId, _orderCxt.ClientDesc);
            _codeProcessResult = WriteMessage.MakeAction(Belvinix.Core.Properties.Resources.ProcatMainLogic_OrderOpened, MainLogicMessage.MessageTypes.Information, _codeProcessResult, WriteMessage.MsgActions.Append);
            if (IsNoPledge())
                _codeProcessResult = WriteMessage.MakeAction(Belvinix.Core.Properties.Resources.ProcatMainLogic_StoredPledgeNotTaken, MainLogicMessage.MessageTypes.Warning, _codeProcessResult, WriteMessage.MsgActions.Append);
            DoTransition("OnOrderOpen");
        }

        /// <summary>
        /// Clears the per-scan stores and the order context. _storeClient, SelProcatService,
        /// _reservationOrder, _procatCxt, _abonementsBefore, the close flag and the accumulated
        /// message are left as they are.
        /// </summary>
        void InitStateObjectsToNull()
        {
            _cardStore = null;
            Code = null;
            _inventoryStore = null;
            _inventoryGroupStore = null;
            _storeDiscountType = null;
            _storeCodeType = CodeTypes.Unknown;
            _orderCxt = null;
        }

        /// <summary>
        /// Replaces the context on each call, so order contexts built afterwards start from a new
        /// one instead of objects loaded into the previous one.
        /// </summary>
        void CreateProcatContext()
        {
            _procatCxt = new ProcatContext(MainSaId, ServiceCode, GeographyId);
        }

        /// <summary>
        /// Возвращает OrderContext если здесь всё нормально и null - в противоположном случае
        /// </summary>
        /// <param name="inv"></param>
        /// <param name="orderCxt"></param>
        /// <param name="additionalCheck"></param>
        /// <returns></returns>
        static CurrentOrderContext AssertInvMoveAllowed
            ([Belvinix.Common.Misc.JetBrains.Annotations.NotNull]InventoryBase inv, CurrentOrderContext orderCxt, Func<Exception> additionalCheck = null)
        {
            // Ошибка при вызове метода [AddInventoryToOrder]: OrderContext-null
            if (inv == null)
                throw new InvalidOperationException();
            // Preconditions for moving any inventory: both arguments non-null, the owner's stocks
            // loaded, and the owner either operatable or the organisation. additionalCheck returns
            // an exception to throw, or null to pass, and the same context is returned so callers
            // use the checked value directly.
            if (orderCxt == null)
                throw new InvalidOperationException();
            var invSa = inv.Owner;
            if (invSa.LoadState == StockLoadState.Pending)
                throw new InvalidOperationException(Belvinix.Core.Properties.Resources.ProcatMainLogic_AssertInvMoveAllowed_SuperAccountNotLoaded);
            // Нельзя выдать/взять инвентарь - инвентарь списан!
            if (!invSa.IsOperatable && !invSa.IsOrganization)
                throw new InvalidOperationException(
                    string.Format(Belvinix.Core.Properties.Resources.ProcatMainLogic_AssertInvMoveAllowed_InventoryTrashed, inv.Code));
            if (additionalCheck != null)
            {
                var arrt = additionalCheck();
                if (arrt != null)
                    throw arrt;
            }
            return orderCxt;
        }

        void AddInventoryToOrder(Inventory inventory, CurrentOrderContext orderContext)
        {
            // Toggles one individual item in the order. An item held by another client or another
            // organisation is refused, and a second scan of an item already pending removes it. An
            // item inside a pending organisation packet breaks that packet up: the move is dropped
            // and its other items become single pending changes, so with packet {A, B, C} pending
            // a scan of B leaves A and C pending and B out. An item inside a pending client packet
            // is taken out of it. Only otherwise is the item added, after the limit check, which
            // throws at the limit.
            var orderCxt = AssertInvMoveAllowed(inventory, orderContext);
            var sa = inventory.Owner;
            if (sa.IsOperatable && sa.Id != orderCxt.Client.Id)
                throw new InvalidOperationException(Belvinix.Core.Properties.Resources.ProcatMainLogic_AddInventoryToOrder_InventoryAlreadyGiven);
            if (sa.IsOrganization && sa.Id != orderCxt.Organisation.Id)
                throw new InvalidOperationException(Belvinix.Core.Properties.Resources.ProcatMainLogic_AddInventoryToOrder_InventoryFromAnotherOrganization);

            // если это возврат проданного, то убрать его из заказа

            if (orderCxt.PendingChanges.Contains(inventory))
            {
                orderCxt.PendingChanges.Remove(inventory);
                return;
            }

            // ищем инвентарь в пакетах текущего заказа
            var invInPacket = (orderCxt.PendingPacketChanges
                .Where(move => move.Packet.Owner.Type.Equals(SuperAccountType.Organization))
                .SelectMany(move =>
                move.InventoriesInPacket, (move, inv) => new { inv, move })
                .SingleOrDefault(a => a.inv.Id == inventory.Id));

            // если после группой в сторону инвентаря есть плюс то удаляем единицу из пакета перемещения
            if (invInPacket != null)
            {
                // SingleOrDefault above throws if the item appears in more than one organisation
                // packet move.
                orderCxt.PendingPacketChanges.Remove(invInPacket.move);
                foreach (var itemInv in invInPacket.move.InventoriesInPacket)
                {
                    if (itemInv.Id != inventory.Id)
                        orderCxt.PendingChanges.Add(itemInv);
                }
            }
            else
            {
                // ищем группу инвентаря.
                var invIPacketGroup = (orderCxt.PendingPacketChanges
                    .Where(move => move.Packet.Owner.Type.Equals(SuperAccountType.Client))
                    .SelectMany(move =>
                    move.InventoriesInPacket, (move, inv) => new { inv, move })
                    .SingleOrDefault(a => a.inv.Id == inventory.Id));
                // если после группой в сторону инвентаря есть плюс то удаляем единицу из пакета перемещения
                if (invIPacketGroup != null)
                {
                    var ourPacketMove = invIPacketGroup.move;
                    if (ourPacketMove != null)
                    {
                        // Removal is by Id, so every copy of this item in the client packet goes,
                        // and the whole move is removed once its list is empty.
                        var keyIdForRemoveFromPacket = invIPacketGroup.inv.Id;
                        ourPacketMove.InventoriesInPacket.RemoveAll(
                            inventoryBase => inventoryBase.Id == keyIdForRemoveFromPacket);
                        if (ourPacketMove.InventoriesInPacket.Count == 0)
                            orderCxt.PendingPacketChanges.RemoveAll(
                                pendingPacket => pendingPacket.Packet.Id == ourPacketMove.Packet.Id);
                    }
                }
                else if (IsAllowGiveoutByAmount(orderContext))
                    orderCxt.PendingChanges.Add(inventory);
            }
        }

        /// <summary>
        /// Проверка на превышение лимита выдачи
        /// </summary>
        /// <param name="orderCxt">контекст текущего заказа</param>
        /// <param name="isThrowException">throw exception, если превышен лимит</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException">при достижении лимита выдачи</exception>
        bool IsAllowGiveoutByAmount(CurrentOrderContext orderCxt, bool isThrowException = true)
        {
            // Counts what the order gives out and what the client already holds against
            // GiveoutLimit; 0 disables the check. The call is refused as soon as the count reaches
            // the limit. Example: limit 3 with two items counted gives 2 < 3, so a third is
            // allowed; the next call sees 3 and is refused.
            var limit = GiveoutLimit;
            if (limit == 0)
                return true;

            var result = true;

            // счетчик осуществленных выдач
            var count = 0M;

            // список обрабатываемых колекций
            var colections = new List<IEnumerable<InventoryBase>>
                                 {
                                     // текущие изменения
                                     orderCxt.PendingChanges,

                                     // пенды в сторону инвентаря
                                     orderCxt.PendingPacketChanges
                                         .SelectMany(
                                             m => m.InventoriesInPacket,
                                             (m, i) =>
                                             m.Packet.Owner.Type == SuperAccountType.Organization ? i : null)
                                         .Where(i => i != null)
                                 };

            // функция посчета выдачи
            Func<IEnumerable<InventoryBase>, decimal> getAmount = collection =>
                                                                      {
                                                                          var amount = 0M;

                                                                          foreach (var inv in collection)
                                                                          {
                                                                              // наименования
                                                                              var instrument = inv as Inventory;
                                                                              // Individual items count when held by any
                                                                              // organisation account, groups only when held by
                                                                              // this order's organisation; items in organisation
                                                                              // packet moves are counted the same way.
                                                                              if (instrument != null &&
                                                                                  instrument.Owner.Type ==
                                                                                  SuperAccountType.Organization)
                                                                                  amount++;

                                                                              // пакеты
                                                                              var invGroup = inv as InventoryGroup;
                                                                              if (invGroup != null)
                                                                              {
                                                                                  var owner =
                                                                                      invGroup.Owner;

                                                                                  if (owner.Id == orderCxt.Organisation.Id)
                                                                                      amount++;
                                                                              }
                                                                          }

                                                                          return amount;
                                                                      };

            // сумируем выдачи
            foreach (var colection in colections)
                count += getAmount(colection);

            // если вообще выдаем
            if (count >= limit)
                result = false;

            // если наименование выдача, то также учитываем что человек брал взаймы у нас
            if (result)
            {
                // Client holdings are counted only when the pending items alone are below the
                // limit: each active Inventory counts 1 and active groups with a positive amount
                // add that amount.
                var stocks = orderCxt.Client.AccountStocks
                    .Where(a => a.IsActive);

                var stocksNotNull = stocks
                    .Where(a => a.Amount > 0);

                var inventories = stocks
                    .Where(a => a is Inventory);

                var groups = stocksNotNull
                    .Where(a => a is InventoryGroup);

                // Example: limit 5, two organisation items pending, and a client holding one
                // active item and a group stock of 2: 2 + 1 + 2 = 5, so adding is refused; with
                // limit 6 it is allowed.
                count += inventories.Count() +
                    groups.Sum(a => a.Amount);

                if (count >= limit)
                    result = false;
            }

            // выбрасывем если не успешно
            if (!result && isThrowException)
                throw
                    new InvalidOperationException("Нельзя выдать инвентарь - ограничение на количество");

            // With isThrowException false the method only reports; every call in this class uses
            // the default and throws.
            return result;
        }

        /// <summary>
        /// Добавление в заказ инвентаря, относящегося к группе
        /// </summary>
        /// <param name="invGroup"></param>
        /// <param name="orderContext"></param>
        /// <param name="codeProcessResult"></param>
        void AddInventoryGroupToOrder(InventoryGroup invGroup, CurrentOrderContext orderContext, ref MainLogicMessage codeProcessResult, PendingAction explicitAction = PendingAction.None)
        {
            // Adds or removes one unit of an amount-based group. The group must belong either to
            // the client, a return, or to the organisation, a giveout; anything else throws.
            var orderCxt = AssertInvMoveAllowed(invGroup, orderContext);
            var sa = invGroup.Owner;
            var isReturn = sa.Id == orderCxt.Client.Id;
            var isGiveout = sa.Id == orderCxt.Organisation.Id;
            if (isReturn == isGiveout)
                throw new InvalidOperationException("isReturn == isGiveout");
            // проверяем есть ли группа такого же типа
            var existGroup =
                InventoryBase.GetCompatibleInventory(invGroup, orderCxt.PendingChanges)
                as InventoryGroup;
            // At most one action is recorded. With no compatible group pending, a same-category,
            // same-code group with another Id in a pending packet dissolves that packet, otherwise
            // one unit is added after the limit check. The same group already pending adds another
            // unit unless Remove is forced; a different compatible group, or a forced Remove,
            // takes the pending group out.
            var action = new Dictionary<PendingAction, InventoryBase>();
            // если группы нет
            if (existGroup == null)
            {
                // то ищем группу в пакетах
                var invGroupsPd = orderCxt.PendingPacketChanges
                    .SelectMany(p => p.InventoriesInPacket,
                                (p, i) => new { p, i })
                    .Where(a => a.i.ProcatCategory.Id == invGroup.ProcatCategory.Id
                                && a.i.Code == invGroup.Code);
                var groupInPacket = invGroupsPd
                    .FirstOrDefault(a => a.i.Id != invGroup.Id);
                var isFoldPacket = groupInPacket != null;
                if (isFoldPacket)
                {
                    // то удаляем его из пакета
                    var move = groupInPacket.p;
                    // удаляем перемещение из пенд изменений заказа
                    orderCxt.PendingPacketChanges.Remove(move);
                    // налаживаем перемещения пакетов инвентаря
                    foreach (var item in groupInPacket.p.InventoriesInPacket)
                    {
                        // All items of the dissolved packet become pending, then the first one
                        // matching this group's code and category is removed again; if none
                        // matches, a plain Exception is thrown.
                        orderCxt.PendingChanges.Add(item);
                    }
                    // и пытаемся найти группу в этом пакете
                    var invInGroup = move.InventoriesInPacket.FirstOrDefault(
                        a => a.Code == invGroup.Code &&
                            a.ProcatCategory.Id == invGroup.ProcatCategory.Id);
                    if (invInGroup != null)
                        orderCxt.PendingChanges.Remove(invInGroup);
                    else
                        throw new Exception("Что-то не так с расформированием пакета");
                }
                else if (IsAllowGiveoutByAmount(orderContext))
                    action.Add(PendingAction.Add, invGroup);
            }
            else if (existGroup.Id == invGroup.Id && explicitAction != PendingAction.Remove)
            {
                if (IsAllowGiveoutByAmount(orderContext))
                    action.Add(PendingAction.Add, invGroup);
            }
            else
                action.Add(PendingAction.Remove, existGroup);

            // Nothing more happens when no action was recorded, which is the case after a packet
            // was dissolved.
            var i = action.Count;
            switch (i)
            {
                case 1:
                    if (action.ContainsKey(PendingAction.Add))
                    {
                        // Before adding, the side that gives is checked against its holdings and
                        // what this order already moves of the same code, so no balance goes below
                        // 0.
                        var clientDelta = orderCxt.PendingChanges
                            .Where(a => a.Owner.Id == orderCxt.Client.Id)
                                .Where(a => a.Code == invGroup.Code).Count();

                        var packetsDelta = orderCxt.PendingPacketChanges
                            .Where(a => a.Packet.Owner.Id == orderCxt.Client.Id);
                        var invsInPacket = new List<InventoryBase>();
                        foreach (var packetMove in packetsDelta)
                        {
                            invsInPacket.AddRange(packetMove.InventoriesInPacket
                                .Where(a => a.Code == invGroup.Code));
                        }
                        // дельта чтения из пакетов
                        var packetDeltaClientCount = invsInPacket.Count;

                        var clientMax = 0M;
                        var existGroupInClient = orderCxt.Client.FindAll<InventoryGroup>()
                            .FirstOrDefault(a => a.ProcatCategory.Id == invGroup.ProcatCategory.Id
                                && a.Code == invGroup.Code);
                        if (existGroupInClient != null)
                            clientMax = existGroupInClient.Amount;

                        var orgDelta = orderCxt.PendingChanges
                            .Where(a => a.Owner.Id == orderCxt.Organisation.Id)
                                .Where(a => a.ProcatCategory.Id == invGroup.ProcatCategory.Id)
                                .Where(a => a.Code == invGroup.Code).Count();
                        // дельта записи в пакеты
                        var orgPacketsDelta = orderCxt.PendingPacketChanges
                            .Where(a => a.Packet.Owner.Id == orderCxt.Organisation.Id);
                        var orgInPackets = new List<InventoryBase>();
                        foreach (var packetMove in orgPacketsDelta)
                        {
                            orgInPackets.AddRange(packetMove.InventoriesInPacket
                                .Where(a => a.Code == invGroup.Code));
                        }
                        // Holdings come from the accounts as loaded: the client's group is matched
                        // by category and code, the organisation's by code only.
                        var operatorMax = 0M;
                        var existGroupInOrg = orderCxt.Organisation.FindAll<InventoryGroup>()
                            .FirstOrDefault(a => a.Code == invGroup.Code);
                        if (existGroupInOrg != null)
                            operatorMax = existGroupInOrg.Amount;
                        // если забираем с точки, то не должно быть отрицательных остатков у клиента
                        var isEnoughGiveClient = false;
                        // Return check: client holding minus this unit, minus pending returns and
                        // client packet items of this code, plus pending giveouts. Example: client
                        // holds 3 with two returns pending and nothing else: 3 - 1 - 2 - 0 + 0 =
                        // 0, allowed; a fourth scan gives -1 and is refused.
                        if (isReturn
                                && clientMax - 1 - clientDelta - packetDeltaClientCount + orgDelta >= 0)
                        {
                            isEnoughGiveClient = true;
                        }
                        // если возвращаем на точку то не должно быть отрицательных остатков у организации
                        var isEnoughGiveOperator = false;
                        // Giveout check: organisation holding minus this unit, plus pending
                        // returns, minus pending giveouts and organisation packet items of this
                        // code. Example: organisation holds 5 with four giveouts pending: 5 - 1 +
                        // 0 - 4 - 0 = 0, allowed; the next one is refused.
                        if (isGiveout
                                && operatorMax - 1 + clientDelta - orgDelta - orgInPackets.Count >= 0)
                        {
                            isEnoughGiveOperator = true;
                        }
                        if (isEnoughGiveClient || isEnoughGiveOperator)
                            orderCxt.PendingChanges.Add(action[PendingAction.Add]);
                        else
                        {
                            var directionName = isReturn
                                                    ? Belvinix.Core.Properties.Resources.ProcatMainLogic_AddInventoryGroupToOrder_Return
                                                    : Belvinix.Core.Properties.Resources.ProcatMainLogic_AddInventoryGroupToOrder_Giveout;
                            var messageText =
                                string.Format(
                                    Belvinix.Core.Properties.Resources.ProcatMainLogic_AddInventoryGroupToOrder_UnableToMakeOperation,
                                    directionName);
                            // A refusal is reported through the ref message rather than thrown, so
                            // the order is left unchanged and the caller carries on.
                            codeProcessResult = WriteMessage.MakeAction(messageText,
                                                                        MainLogicMessage.MessageTypes.Error,
                                                                        codeProcessResult,
                                                                        WriteMessage.MsgActions.Append);
                        }
                    }
                    else if (action.ContainsKey(PendingAction.Remove))
                    {
                        // Removal only happens when the group is actually in the pending list;
                        // otherwise the call has no effect.
                        var removInv = action[PendingAction.Remove];
                        var isRemoved = orderCxt.PendingChanges.Contains(removInv);
                        if (isRemoved)
                            orderCxt.PendingChanges.Remove(removInv);
                    }
                    else
                        throw new NotSupportedException("WTF?");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Расчет заказов
        /// </summary>
        /// <param name="currentOrderContext"></param>
        static void CalculatePackets(CurrentOrderContext currentOrderContext)
        {
            // Returns are calculated before giveouts on the same context; each handler calls this
            // after changing pending items and before the order is shown again.
            var calculator = new PacketCalculator(currentOrderContext);
            calculator.CalculateReturns();
            calculator.CalculateGiveouts();
        }

        /// <summary>
        /// Обнуление ОМ
        /// В случае, если не получилось записать или меняется время записи
        /// </summary>
        void ResetObjectModel()
        {
            // Rebuilds the order from fresh objects after a failure or a cashier cancel.
            // _procatCxt is replaced first, even if a later step throws. A new order context is
            // built for the same client Id, a separately set discount owner is carried over, and
            // every pending item and packet item is mapped to its fresh counterpart, dropping
            // those that no longer exist; packets are reused after rejecting their changes. The
            // old OrderStack is not carried over here, and _orderCxt is replaced only after every
            // step succeeds.
            CreateProcatContext();
            var oldOrderCxt = _orderCxt;
            var newOrderCxt = new CurrentOrderContext(_procatCxt, oldOrderCxt.Client.Id);
            // копирование дисконта
            if (oldOrderCxt.DiscountOwner.Id != oldOrderCxt.Client.Id)
                newOrderCxt.DiscountOwner = oldOrderCxt.DiscountOwner;
            // Пробег по заказам
            foreach (var pendingChange in oldOrderCxt.PendingChanges)
            {
                var pendingNewOmChange = ProcessInvForNewOm(pendingChange, newOrderCxt);
                if (pendingNewOmChange != null)
                    newOrderCxt.PendingChanges.Add(pendingNewOmChange);
            }
            // перебор пакетов в контексте
            foreach (var packetMove in oldOrderCxt.PendingPacketChanges)
            {
                // получчим пакет
                var packet = packetMove.Packet;
                // избавляем его от бремени грязи
                packet.RejectChanges();
                var packetMoveNew = new PacketMove {Packet = packet};
                foreach (var packetMoveInventory in packetMove.InventoriesInPacket)
                {
                    var pendingNewOmChange = ProcessInvForNewOm(packetMoveInventory, newOrderCxt);
                    if (pendingNewOmChange != null)
                        packetMoveNew.InventoriesInPacket.Add(pendingNewOmChange);
                }
                newOrderCxt.PendingPacketChanges.Add(packetMoveNew);
            }

            newOrderCxt.CheckChangesAvailable();

            // то место, где идет присваивание нового времени
            newOrderCxt.Time = _currentTimeProvider.GetTime();
            
            _orderCxt = newOrderCxt;
        }

        static InventoryBase ProcessInvForNewOm(InventoryBase oldCxtChange, CurrentOrderContext newcxt)
        {
            // из старого контекста может прилететь грязная сущность
            oldCxtChange.RejectChanges();

            // Maps one item from the old context to the object now loaded in the new one. Groups
            // are reselected by code in the direction given by their old owner. Individual items
            // are looked up on the new organisation and client; if neither holds one, it is loaded
            // by code and attached to whichever of the two owns it, else it is dropped with null,
            // and an item on both accounts is a data error. The result must keep its old owner Id:
            // an item pending giveout from the organisation but now found on the client throws the
            // parallel-order message.
            InventoryBase result;
            var oldCxtChangeGr = oldCxtChange as InventoryGroup;
            if (oldCxtChangeGr != null)
            {
                var orderInvGr = oldCxtChangeGr;
                var direction = GetDirectionFromOrderChange(orderInvGr);
                var item = SelectSingleInventoryGroupByCode.MakeSelection(orderInvGr.Code, direction, newcxt.Organisation, newcxt.Client);

                result = item;
            }
            else
            {
                var oldCxtChangeIn = oldCxtChange as Inventory;
                if (oldCxtChangeIn != null)
                {
                    var orderInv = oldCxtChangeIn;

                    // На ОпСч   
                    var newInvInOrg = newcxt.Organisation.Find<InventoryBase>(orderInv.Id);
                    // На КлСч
                    var newInvInCli = newcxt.Client.Find<InventoryBase>(orderInv.Id);

                    // Если инвентаря не существует ни у кого
                    if (newInvInOrg == null
                        && newInvInCli == null)
                    {
                        var dac = StockDataAccess<InventoryBase, InventoryBaseAccessor>.CreateInstance();
                        var inv = dac.SelectIndividualByCode(orderInv.Code, newcxt.Organisation, newcxt.Client);
                        if (inv == null)
                            return null;
                        if (inv.Owner.Id == newcxt.Organisation.Id)
                        {
                            inv.Owner = newcxt.Organisation;
                            newInvInOrg = inv;
                        }
                        else if (inv.Owner.Id == newcxt.Client.Id)
                        {
                            inv.Owner = newcxt.Client;
                            newInvInCli = inv;
                        }
                        else
                            return null;
                    }

                    if (newInvInOrg != null && newInvInCli != null)
                        throw new Exception("Ошибка в данных БД");

                    result = newInvInOrg ?? newInvInCli;
                }
                else
                {
                    throw new NotSupportedException(string.Format(Belvinix.Core.Properties.Resources.ProcatMainLogic_ProcessInvForNewOm_InventoryCategoryUnsupported,
                                                                  oldCxtChange.GetType().FullName));
                }
            }

            if (result.Owner.Id != oldCxtChange.Owner.Id)
            {
                var message = Belvinix.Core.Properties.Resources.ProcatMainLogic_ProcessInvForNewOm_ParrallelOrders + Environment.NewLine +
                              Belvinix.Core.Properties.Resources.ProcatMainLogic_ProcessInvForNewOm_CollisionInventory + result;
                throw new InvalidOperationException(message);
            }

            return result;
        }

        /// <summary>
        /// Введен код инвентарного объекта или группы (из идл)
        /// </summary>
        /// <param name="orderCxt">принимает контекст, чтобы в будущем можно было использовать этот же код и для возврата</param>
        void SetValidSaInOrder(CurrentOrderContext orderCxt)
        {
            // На всякий случай проверяем, что суперсчет точки принадлежит компании
            // и позже использовать везде точку а не компанию
            if (orderCxt.ProcatSp.SuperAccount != orderCxt.Organisation)
                throw new Exception("суперсчёт точки проката неверный");

            // Final validation before processing: the time set here is the value PledgesReport
            // later compares with, then the client is reloaded and the pending changes and
            // references are checked. Each pending group is then reloaded by key and must still
            // have the same owner and pass AssertChangeAmount with 1.
            orderCxt.Time = _currentTimeProvider.GetTime();
            orderCxt.ReloadClient(true);
            orderCxt.CheckChangesAvailable();
            orderCxt.ValidateReferences(true);

            var dal = StockDataAccess<InventoryBase, InventoryBaseAccessor>.CreateInstance();
            var foldedInitialContext = CurrentOrderContext.FoldPendingChanges(orderCxt.PendingChanges);
            foreach (var pendingPair in foldedInitialContext)
            {
                // Проверка группы
                var existGroup = pendingPair.Key as InventoryGroup;
                if (existGroup != null)
                {
                    // существующая группа
                    var key = existGroup.Id;
                    // создает группу инвентаря бд или null
                    var inventoryGroup = dal.SelectByKey(key) as InventoryGroup;
                    // если вдруг не существует такой группы, то выброс исключения
                    if (inventoryGroup == null)
                        throw new NullReferenceException(string.Format(Belvinix.Core.Properties.Resources.ProcatMainLogic_SetValidSaInOrder_InventorynotFound, key));
                    // В случае с инвентарными достоверность nикаким боком не проверяется. 
                    // Это фантомные объекты, коворых не может быть в БД на момент заказа, в противном 
                    // случае это дубликат, поэтому я не думаю что это будет корректно исправлять 
                    if (inventoryGroup.Owner.Id != existGroup.Owner.Id)
                        CurrentOrderContext.ThrowInvalidOwnerErrorHelper(existGroup, inventoryGroup);
                    CurrentOrderContext.AssertChangeAmount(inventoryGroup, 1);
                }
            }

            // сохранение состояний абонементов
            _abonementsBefore = new Dictionary<int, decimal>(orderCxt.Client.AccountStocks.Count);
            // Abonement amounts are captured after the reload and before processing, for
            // PledgesReport; a duplicate abonement Id would throw from Dictionary.Add.
            foreach (AccountStock s in orderCxt.Client.AccountStocks)
            {
                var ab = s as Abonement;
                if (ab != null)
                    _abonementsBefore.Add(ab.Id, ab.Amount);
            }
        }

        /// <summary>
        /// Определяет вид изменений (группы) (Кому добавить ту группу)
        /// </summary>
        /// <param name="orderChangeEntry">Инвентарный объект к рассмотрению</param>
        /// <returns></returns>
        static ProcatActions GetDirectionFromOrderChange(InventoryGroup orderChangeEntry)
        {
            // Client-owned groups are returns and organisation-owned ones giveouts; the owner must
            // already be loaded and any other owner type throws.
            if (orderChangeEntry.Owner.LoadState == StockLoadState.Pending)
                throw new ArgumentException(Belvinix.Core.Properties.Resources.ProcatMainLogic_GetDirectionFromOrderChange_OrganizationNotLoaded);

            switch (orderChangeEntry.Owner.Type)
            {
                case SuperAccountType.Client:
                    {
                        return ProcatActions.Return;
                    }
                case SuperAccountType.Organization:
                    {
                        return ProcatActions.GiveOut;
                    }
                default:
                    throw new NotSupportedException("Тип суперсчёта не поддерживается");
            }
        }

        bool IsSomeGivenOut()
        {
            // Decides whether a contract is printed after the transactions. An individual
            // Inventory counts when its owner is this order's client and a group when its owner is
            // the organisation; other pending items are skipped. Failing that, any packet move
            // whose packet belongs to the organisation counts.
            var result = false;
            foreach (var pendingChange in _orderCxt.PendingChanges)
            {
                if (pendingChange is Inventory && pendingChange.Owner.Id != _orderCxt.Client.Id)
                    continue;
                if (pendingChange is InventoryGroup && pendingChange.Owner.Id != _orderCxt.Organisation.Id)
                    continue;
                result = true;
                break;
            }
            if (result)
                return true;

            foreach (var pendingPacketChange in _orderCxt.PendingPacketChanges)
            {
                if (pendingPacketChange.Packet.Owner.Id == _orderCxt.Organisation.Id)
                {
                    // любое перемещение в сторону КСчет организации говорит о том, что что-то отдается
                    result = true;
                    break;
                }
                // любое  другое перемещение говорит о возврате
            }
            return result;


        }

        /// <summary>
        /// Запрещен ли вывод заказа из-за залога
        /// </summary>
        /// <returns></returns>
        bool IsDenyCloseOrderByPledge()
        {
            // Если в заказе есть инвентарь и залог не взят и нужен для выполнения этой операции, то нельзя выполить заказ
            return (StoredPledgesAccess != StoredPledgesWorkAccess.EnabledAll &&
                (_orderCxt.PendingChanges.Count > 0 || _orderCxt.PendingPacketChanges.Count > 0)
                   && IsNoPledge());
        }

        /// <summary>
        /// Отсутствует ли залог для операции (генерация соответсвующей ошибки)
        /// </summary>
        /// <returns></returns>
        bool IsNoPledge()
        {
            // True when pledges are required and the order's client holds none; it reads
            // _orderCxt, so it needs an order context.
            return IsPledgeRequied && !StoredPledgeController.IsGot(_orderCxt.Client);
        }

        bool IsAutoPledges()
        {
            // EnabledAll turns on automatic pledge taking at closing and the automatic return
            // after the transactions.
            return StoredPledgesAccess == StoredPledgesWorkAccess.EnabledAll;
        }

        #endregion

        #region pendings

        /// <summary>
        /// None lets a repeated group scan add another unit; Remove forces the removal branch even
        /// for the same group, which is how a second reservation scan takes its units back out.
        /// </summary>
        enum PendingAction
        {
            None,
            Add,
            Remove
        }

        #endregion

        #region code processing actions set

        /// <summary>
        /// An operator card fixes the service point for the order and always requests closing, so
        /// the wrapper processes the order right after this returns.
        /// </summary>
        void ProcessOperatorCode()
        {
            _orderCxt.ProcatSp = SelProcatService;
            _orderCloseFlag = true;
        }

        void ProcessDiscountCard()
        {
            if (_orderCxt == null)
                throw new InvalidOperationException();
            if (_cardStore == null)
                throw new InvalidOperationException();
            // Toggles the discount owner: the card of the current discount owner sets it to null,
            // any other card makes its owner the discount owner. The discount type found for the
            // result decides the message, and closing is requested only once a service point is
            // known.
            _orderCxt.DiscountOwner = _cardStore.Owner.Id == _orderCxt.DiscountOwner.Id ? null : _cardStore.Owner;
            Discount disc;
            DiscountType discType;
            FindClientDiscountActivity.Find(_orderCxt.DiscountOwner, out disc, out discType);
            _storeDiscountType = discType;
            if (IsDiscountExists())
            {
                _codeProcessResult = WriteMessage.MakeAction(string.Format(Belvinix.Core.Properties.Resources.ProcatMainLogic_ProcessDiscountCard_DiscountSet,
                    _storeDiscountType.Name), MainLogicMessage.MessageTypes.Information, _codeProcessResult, WriteMessage.MsgActions.Append);
                if (IsSpKnown(_orderCxt.ProcatSp))
                {
                    _orderCloseFlag = true;
                }
            } else
            {
                _codeProcessResult = WriteMessage.MakeAction(
                    string.Format(Belvinix.Core.Properties.Resources.ProcatMainLogic_ProcessDiscountCard_NoDiscount),
                    MainLogicMessage.MessageTypes.Information, _codeProcessResult, WriteMessage.MsgActions.Append);
            }
        }

        /// <summary>
        /// _reservationOrder is cleared only after the call returns; an exception leaves it set
        /// until the next parse overwrites it.
        /// </summary>
        void ProcessReservationOrder()
        {
            var order = _reservationOrder;
            ProcessReservationOrder(order);
            _reservationOrder = null;
        } 

        void ProcessReservationOrder(ReservationOrder order)
        {
            // The order must still be active. A first scan adds it to the pending reservation
            // list; a second scan with the same Code removes it and undoes its details, with
            // groups forced to Remove once per unit and individual items toggled by
            // AddInventoryToOrder.
            if (!order.StillActive())
                throw new InvalidOperationException("Заказ на резервирование неактивен");

            var pendingReservationOrders = _orderCxt.PendingReservationOrdersChanges;

            // найти в списке
            var existing = pendingReservationOrders.SingleOrDefault(a => a.Code == order.Code);
            if (existing != null)
            {
                pendingReservationOrders.Remove(existing);

                // "выдача" заказа
                foreach (var detail in existing.Details)
                {
                    var instrument = detail.TargetStock;

                    var invGroup = (instrument as InventoryGroup);
                    if (invGroup != null)
                    {
                        // выдаём заданное количество
                        for (var idx = 0; idx < detail.Amount; idx++)
                        {
                            AddInventoryGroupToOrder(invGroup, _orderCxt, ref _codeProcessResult, PendingAction.Remove);
                        }
                    }
                    else
                    {
                        var inventory = instrument as Inventory;
                        if (inventory != null)
                        {
                            AddInventoryToOrder(inventory, _orderCxt);
                        }
                        else
                            throw new InvalidOperationException("Неподдерживаемый тип инвентаря");
                    }
                }
            }
            else
            {
                // Only approved orders (IsOrderApproved) are accepted on a first scan, and the
                // check comes before the order joins the pending list.
                if (!order.IsOrderApproved)
                    throw new InvalidOperationException("Заказ на резервирование инвентарей не подобран менеджером");

                pendingReservationOrders.Add(order);
                // "приём" заказа
                var invBaseAccessor = StockDataAccess<InventoryBase, InventoryBaseAccessor>.CreateInstance();
                foreach (var detail in order.Details)
                {
                    var instrument = detail.TargetStock;

                    // A detail without its TargetStock is resolved by TargetStockId, first on the
                    // loaded organisation and otherwise from the database, stored back on the
                    // detail and then applied; a stock that cannot be found throws
                    // StockNotFoundException.
                    if (instrument == null)
                    {
                        // на случай некорректного заказа подгружаем из БД

                        var id = detail.TargetStockId;

                        // попробовать получить из контекста
                        var stockInOrg = _orderCxt.Organisation.FindAccountStock(id);
                        if (stockInOrg != null)
                        {
                            instrument = stockInOrg as InventoryBase;
                        }
                        else
                        {
                            // грузим из БД
                            instrument = invBaseAccessor.SelectByKey(detail.TargetStockId);
                        }

                        if (instrument == null)
                            throw new StockNotFoundException("Не найден инвентарь " + detail.Category + " с Id " + detail.TargetStockId);
                        // устанавливаем его свойство
                        detail.TargetStock = instrument;

                        var invGroup = (instrument as InventoryGroup);
                        if (invGroup != null)
                        {
                            // выдаём заданное количество
                            for (var idx = 0; idx < detail.Amount; idx++)
                            {
                                // Each unit is added by its own call. Example: a detail with
                                // Amount 3 runs three group additions, each with its own balance
                                // and limit check.
                                AddInventoryGroupToOrder(invGroup, _orderCxt, ref _codeProcessResult, PendingAction.None);
                            }
                        }
                        else
                        {
                            var inventory = instrument as Inventory;
                            if (inventory != null)
                            {
                                AddInventoryToOrder(inventory, _orderCxt);
                            }
                            else
                                throw new InvalidOperationException("Неподдерживаемый тип инвентаря");
                        }
                    }
                }
            }

            // Packets are recalculated once after all details, then the order and a message with
            // the reservation code and storage place number are shown.
            CalculatePackets(_orderCxt);
            _output.CommandShowOrder(InstanceId, _orderCxt.ShowOrderPack);
            _codeProcessResult = WriteMessage.MakeAction("Заказ {0} добавлен. Номер ячейки {1}",
                order.Code, order.StoragePlaceNumber.ToString(),
                MainLogicMessage.MessageTypes.Information, _codeProcessResult, WriteMessage.MsgActions.Append);
        }

        bool IsSameClientCard()
        {
            if (!IsNeedCloseOrderSameClientCard)
                return true;
            var code = Code;
            // True when some card held by _storeClient has exactly the scanned code.
            var card = _storeClient.AccountStocks.OfType<Card>().FirstOrDefault(a => a.Code.Equals(code));

            return card != null;
        }

        void ProcessClientCodeInput()
        {
            // A client card requests closing only after ProcatSp has been set, which
            // ProcessOperatorCode does; without it, or for a card refused by IsSameClientCard,
            // only an error is appended and the order stays open.
            if (_orderCxt.ProcatSp != null)
            {
                if (IsSameClientCard())
                {
                    _orderCloseFlag = true;
                    return;
                }
                var messageText = Belvinix.Core.Properties.Resources.ProcatMainLogic_ProcessClientCodeInputExecuteCode_ClosingOrderWithWrongClient;
                _codeProcessResult = WriteMessage.MakeAction(messageText, MainLogicMessage.MessageTypes.Error,
                _codeProcessResult, WriteMessage.MsgActions.Append);
                return;
            }

            var messageText1 =
                Belvinix.Core.Properties.Resources.ProcatMainLogic_ProcessClientCodeInputExecuteCode_CloseOrderWithOperatorsCard;
            _codeProcessResult = WriteMessage.MakeAction(messageText1, MainLogicMessage.MessageTypes.Error,
                                                         _codeProcessResult, WriteMessage.MsgActions.Append);
        }

        #endregion

        #region states activities

        #region static

        public InventoryDesc InventoryDescForStore
        {
            get
            {
                // Builds the info shown for organisation-held inventory scanned in idle. With a
                // tariff for the item's category in the local currency, price examples are
                // computed for 1, 2 and 5 hours from now; without a tariff the description uses
                // the Tarif_not_set text, and without a category the price list is empty.
                Inventory inv = _inventoryStore;
                if (inv == null)
                    return null;
                InventoryDesc invDesc = InventoryDesc.FromInventory(inv);
                // Цены на разные промежутки
                var periodsPriceDescr = new[]
                {
                    new KeyValuePair<TimeSpan, string>(new TimeSpan(1, 0, 0), Belvinix.Core.Properties.Resources.ProcatMainLogic_InventoryDescForStore_OneHour),
                    new KeyValuePair<TimeSpan, string>(new TimeSpan(2, 0, 0), Belvinix.Core.Properties.Resources.ProcatMainLogic_InventoryDescForStore_TwoHours),
                    new KeyValuePair<TimeSpan, string>(new TimeSpan(5, 0, 0), Belvinix.Core.Properties.Resources.ProcatMainLogic_InventoryDescForStore_FiveHours)
                };
                var examples = new List<PriceExample>();
                if (inv.ProcatCategory != null)
                {
                    Currency localCurrency = SkiObjectsHelper.Currency;
                    BaseTariff tariff = DataAccessor<BaseTariff, BaseTariffAccessor>.CreateInstance().Select(inv.ProcatCategory,
                                                                                               localCurrency);
                    if (tariff != null)
                    {
                        invDesc.TariffDesc = BaseTariff.GetUserFriendlyTariffDescr(tariff);
                        DateTime now =  _currentTimeProvider.GetTime();
                        PriceContext context = PriceManager.Instance.InitPriceContext(
                            inv.ProcatCategory, localCurrency, SkiObjectsHelper.DayType, 1, now, now, now, null, true);
                        foreach (var keyValuePair in periodsPriceDescr)
                        {
                            // The same PriceContext is reused, so the examples differ only in To.
                            // Example: at 10:00 the ends are 11:00, 12:00 and 15:00.
                            context.To = now + keyValuePair.Key;

                            ProcatCalcResult price = CalcTotalHelper(context);

                            examples.Add(new PriceExample
                                                    {
                                                        Description = keyValuePair.Value,
                                                        Price = price.ToString()
                                                    });
                        }
                    }
                    else
                    {
                        invDesc.TariffDesc = Belvinix.Common.Misc.CommonResources.Tarif_not_set;
                    }
                }
                invDesc.Prices = examples;

                return invDesc;
            }
        }

        static ProcatCalcResult CalcTotalHelper(PriceContext context)
        {
            // A calculation failure never escapes: price manager and argument errors keep their
            // message, other exceptions get the calculation error prefix, and a null result
            // without an exception gives the unknown-error text.
            PriceManager priceManager = PriceManager.Instance;
            PriceStack result = null;
            string message = null;
            try
            {
                result = priceManager.Calculate(context);
            }
            catch (PriceManagerException e)
            {
                message = e.Message;
            }
            catch (ArgumentException e)
            {
                message = e.Message;
            }
            catch (Exception e)
            {
                message = Belvinix.Core.Properties.Resources.MSG_ERROR_WHILE_CALC + ": " + e.Message;
            }
            if (result == null)
                return new ProcatCalcResult(message ?? Belvinix.Common.Misc.CommonResources.Error_unknown);

            return new ProcatCalcResult(result.Amount);
        }

        #endregion

        void ManageStoredPledgeManual()
        {
            // Toggles the stored pledge on command. Under NoAccess it only appends a denial. A
            // held pledge goes through TryReturnStoredPledge, which returns it only when
            // IsNeedAutoStoredPledgeReturn allows; otherwise a new pledge is registered.
            // Controller failures become messages, and the client info is refreshed afterwards.
            var orderCli = _orderCxt.Client;
            var message = Belvinix.Core.Properties.Resources.ProcatMainLogic_ManageStoredPledgeManual_Denied;
            // обрабочик проверки доступа
            if (StoredPledgesAccess == StoredPledgesWorkAccess.NoAccess)
            {
                // запрещено вызывать эту команду
                _codeProcessResult = WriteMessage.MakeAction(message, MainLogicMessage.MessageTypes.Error,
                                                       _codeProcessResult, WriteMessage.MsgActions.Append);
                return;
            }
            // обработчик возврата залога
            if (StoredPledgeController.IsGot(orderCli))
                TryReturnStoredPledge();
            else
                TryGetStoredPledge();
            _output.CommandShowClientInfo(InstanceId, _orderCxt.ClientDesc);
        }

        void DoSequenceAfterOrder()
        {
            try
            {
                // Entry of the close state: executes the OrderStack built by DoProcessOrder. If
                // that fails, the later steps are skipped, the message is replaced by the error
                // and the machine goes back to idle.
                var transactionStack = _orderCxt.OrderStack;
                TransactionController.ProvideTransaction(transactionStack, false);
            }
            catch (Exception ex1)
            {
                _codeProcessResult = WriteMessage.MakeAction("Ошибка во время выполнения транзакций:",
                    MainLogicMessage.MessageTypes.Error, null, WriteMessage.MsgActions.Set);
                _codeProcessResult = WriteExceptionMessage.MakeAction(ex1, _codeProcessResult, WriteMessage.MsgActions.Append);
                DoTransition("OnIdle");
                return;
            }
            try
            {
                // From here on the order is committed, so errors are only reported. The close
                // message shows the client's name and money, as a warning when money is negative.
                _codeProcessResult = WriteMessage.MakeAction(
                    Belvinix.Core.Properties.Resources.ProcatMainLogic_DoReturnStoredPledgeAndWriteMsg_OrderDoneClientsDeposit,
                    _orderCxt.Client.Name,
                    _orderCxt.ClientMoney.Amount, MsgOrderCloseMessageType, _codeProcessResult, WriteMessage.MsgActions.Append);

                // With automatic pledges the pledge is returned before the report is built.
                if (IsAutoPledges())
                {
                    TryReturnStoredPledge();
                }

                _codeProcessResult = WriteMessage.MakeAction(PledgesReport,
                    MainLogicMessage.MessageTypes.Information, _codeProcessResult, WriteMessage.MsgActions.Append);

                var instanceId = InstanceId;
                _output.CommandShowClientInfo(instanceId, _orderCxt.ClientDesc);
                // A contract is printed only when IsSomeGivenOut finds something given out.
                if (IsSomeGivenOut())
                    _output.CommandPrintContract(instanceId, _orderCxt.ClientDesc);
            }
            catch (Exception ex3)
            {
                // The message is replaced, not appended, so only the post-commit error is shown;
                // OnIdle is still queued below.
                _codeProcessResult = WriteMessage.MakeAction("Заказ был выполнен, после чего возникла ошибка:",
                    MainLogicMessage.MessageTypes.Error, null, WriteMessage.MsgActions.Set);
                _codeProcessResult = WriteExceptionMessage.MakeAction(ex3, _codeProcessResult, WriteMessage.MsgActions.Append);
            }
            DoTransition("OnIdle");
        }

        void TryReturnStoredPledge()
        {
            // проверям, нужно ли сдать залог
            if (IsNeedAutoStoredPledgeReturn(_orderCxt))
            {
                try
                {
                    // Only ControllerException is turned into a message; any other exception
                    // propagates to the caller.
                    var pledge = StoredPledgeController.Return(_orderCxt.Client, StoredPledgeController.Min,
                                                               StoredPledgeController.Max);
                    var upMessage = string.Format(Belvinix.Core.Properties.Resources.ProcatMainLogic_TryReturnStoredPledge_ReturnedFrom,
                                                  pledge.CellNumber);
                    _codeProcessResult = WriteMessage.MakeAction(upMessage,
                                                                 MainLogicMessage.MessageTypes.Information,
                                                                 _codeProcessResult, WriteMessage.MsgActions.Append);
                }
                catch (ControllerException ex)
                {
                    var downMessage = Belvinix.Core.Properties.Resources.ProcatMainLogic_TryReturnStoredPledge_NotReturned;
                    _codeProcessResult = WriteMessage.MakeActionError(downMessage, ex,
                                             _codeProcessResult, WriteMessage.MsgActions.Append);
                }
            }
        }

        void TryGetStoredPledge()
        {
            // Registration failures of type ControllerException become an error message; anything
            // else propagates.
            try
            {
                _codeProcessResult = GetStoredPledge(_orderCxt.Client, _codeProcessResult);
            }
            catch (ControllerException ex)
            {
                _codeProcessResult = WriteMessage.MakeActionError(Belvinix.Core.Properties.Resources.ProcatMainLogic_TryGetStoredPledge_NotTaken, ex, _codeProcessResult, WriteMessage.MsgActions.Append);
            }
        }

        /// <summary>
        /// Registers a pledge for the client and appends a message with pledge.CellNumber; failures
        /// propagate, which in the automatic path at closing reach
        /// CodeFaultHandlersSeqSubstituteExec.
        /// </summary>
        static MainLogicMessage GetStoredPledge(SuperAccount client, MainLogicMessage logicMessage)
        {
            var pledge = StoredPledgeController.Register(client, StoredPledgeController.Min,
                                                                StoredPledgeController.Max);
            var result = WriteMessage.MakeAction(string.Format(Belvinix.Core.Properties.Resources.ProcatMainLogic_GetStoredPledge_TakenInto,
                                                               pledge.CellNumber),
                                                 MainLogicMessage.MessageTypes.Information,
                                                 logicMessage, WriteMessage.MsgActions.Append);
            return result;
        }

        void CalcCashierCall(CurrentOrderContext orderContext)
        {
            // Decides whether the cashier must be called. The stack must run from the organisation
            // to the client. Three sums are taken on the client's side: transactions out of its
            // inventory stocks, transactions into them, and transactions into its pay stocks.
            var transactionStack = orderContext.OrderStack;
            if (transactionStack == null)
                throw new InvalidOperationException("OrderCxt.OrderStack = null");
            var client = orderContext.Client;
            if (!transactionStack.From.IsOrganization)
                throw new InvalidOperationException();
            if (!transactionStack.To.IsClient)
                throw new InvalidOperationException();

            // инвентарь и пакеты
            var toClientMoney = transactionStack.Where(
                m => m.From != null
                    && m.From.StockType == StockName.Invent
                    && m.From.Owner.Id == client.Id);
            // возвращаемый инвентарь и пакеты
            var fromClientMoney = transactionStack.Where(
                m => m.To != null
                    && m.To.StockType == StockName.Invent
                    && m.To.Owner.Id == client.Id);
            // оплата
            var fromClientPay = transactionStack.Where(
                m => m.To != null
                    && m.To.StockType == StockName.Pay
                    && m.To.Owner.Id == client.Id);

            // Materialised because both the sum and the payment descriptions enumerate it.
            var toClientMoneyList = toClientMoney as IList<TransactionInfo> ?? toClientMoney.ToList();
            var toClientMoneyAmount = toClientMoneyList.Sum(a => a.Amount);

            var fromClientMoneyAmount = fromClientMoney.Sum(a => a.Amount);
            var fromClientPayAmount = fromClientPay.Sum(a => a.Amount);
            var clientMoney = client.MoneyAmount;

            // Проверка на достаточность кредита
            var overdraft = MoneyEnoughTerminator.MinOverdraft(transactionStack, StockName.Invent);
            // A null sum of money and overdraft counts as 0. The pay part is covered when there is
            // no pay, or money with overdraft plus returns reaches it; isNoCash uses money without
            // overdraft. Example: pay 300, money 100, overdraft 150, returns 0: 250 < 300, so
            // neither holds.
            var overdraftPresent = (clientMoney + overdraft) ?? 0;
            var isClientHasMoneyForPledge = fromClientPayAmount <= 0
                ||
                overdraftPresent + fromClientMoneyAmount >= fromClientPayAmount;

            var isNoCash = fromClientPayAmount <= 0
                ||
                clientMoney + fromClientMoneyAmount >= fromClientPayAmount;
            // Payment lines with a positive amount are sent for printing whenever anything is
            // charged from the client's inventory stocks.
            if (toClientMoneyAmount > 0)
            {
                // описания оплаты 
                var clientPayData = new ClientPayData();
                clientPayData.Data =
                toClientMoneyList
                    .Where(a => a.Amount > 0)
                    .Select(a => new ClientPayData.PayDescription
                        {
                            Amount = a.Amount,
                            CategoryName = a.PriceContext.Good.Name,
                            From = a.PriceContext.From,
                            To = a.PriceContext.To,
                            PayName = a.PriceContext.Pay.Name
                        })
                                .ToList();

                _output.CommandPrintPays(InstanceId, clientPayData);
            }

            // Cashier amount is the charge minus the client's money minus returns. Example: charge
            // 500, money 200, returns 100 gives 200, so the cashier is called for 200 and
            // WasCashierCall becomes true; with money 600 it is -200 and no call is made.
            var callAmount = toClientMoneyAmount // сколько пришедших денег
                                - clientMoney   // уже имеющиеся деньги
                                - fromClientMoneyAmount; // возвращаемые средства;
            if (callAmount > 0) // Если сумма заказа больше клиента, но меньше клиента с учетом кредита
            {
                    _output.CommandCallCashier(InstanceId, client.Id, client.Money.Currency.Id, callAmount, isNoCash);

            }
            orderContext.WasCashierCall = callAmount > 0;

            // Thrown after any cashier call or payment printing was sent: pay is due, waiting is
            // not allowed and even overdraft does not cover it. The wrapper then rebuilds the
            // order and shows the message.
            if (fromClientPayAmount > 0 && !IsCashierWaitingAllowed && !isClientHasMoneyForPledge)
                throw new NotEnoughMoneyException(
                    string.Format(Belvinix.Core.Properties.Resources.ProcatMainLogic_CalcCashierCall_NotEnoughMoneyForPledge,
                                  (clientMoney + fromClientMoneyAmount), fromClientPayAmount, overdraft));
        }

        void CashierCommandCancel()
        {
            // сброс ОМ
            ResetObjectModel();
            // Cancel during the wait rebuilds the order from fresh objects, leaving the processed
            // OrderStack behind, and appends a warning; the transition then returns to the opened
            // order, whose entry prints it.
            _codeProcessResult = WriteMessage.MakeAction(Belvinix.Core.Properties.Resources.ProcatMainLogic_ResetOmAndWriteMsg_CanceledByCashier,
                MainLogicMessage.MessageTypes.Warning, _codeProcessResult, WriteMessage.MsgActions.Append);
            _output.CommandShowOrder(InstanceId, _orderCxt.ShowOrderPack);
        }

        static void DoProcessOrder(CurrentOrderContext cxt, ProcatContext procatCxt)
        {
            // Processing starts with zero money and bonus deltas; the resulting stack is kept on
            // the context for CalcCashierCall and DoSequenceAfterOrder.
            var deltaCxt = new DeltaContext {MoneyDelta = 0M, BonusDelta = 0M};

            cxt.OrderStack = ProcessOrder.DoProcessOrder(cxt, deltaCxt, procatCxt);
        }

        void ProcessCancelOrderCode()
        {
            // Hides the order and appends a cancel warning; idle's entry prints it and drops the
            // order context.
            _output.CommandHideOrder(InstanceId);
            _codeProcessResult = WriteMessage.MakeAction("Заказ отменён", MainLogicMessage.MessageTypes.Warning,
                _codeProcessResult, WriteMessage.MsgActions.Append);
            DoTransition("OnIdle");
        }

        /// <summary>
        /// The parameterless overloads let the state table bind handlers that read the stored scan
        /// results.
        /// </summary>
        void ProcessInventoryCode()
        {
            ProcessInventoryCode(_orderCxt, InstanceId, _inventoryStore);
        }

        void ProcessInventoryCode(CurrentOrderContext orderCxt, Guid instanceId, Inventory inventory)
        {
            AddInventoryToOrder(inventory, orderCxt);
            // Packets are recalculated after every change, before the order is shown again.
            CalculatePackets(orderCxt);
            _output.CommandShowOrder(instanceId, orderCxt.ShowOrderPack);
            _codeProcessResult = WriteMessage.MakeAction("{0} добавлен",
                inventory, null, MainLogicMessage.MessageTypes.Information, _codeProcessResult, WriteMessage.MsgActions.Append);
        }

        void ProcessInventoryGroupCode()
        {
            ProcessInventoryGroupCode(_orderCxt, InstanceId, _inventoryGroupStore);
        }

        void ProcessInventoryGroupCode(CurrentOrderContext orderCxt, Guid instanceId, InventoryGroup inventory)
        {
            // The default PendingAction.None lets a repeated scan of the same group add another
            // unit.
            AddInventoryGroupToOrder(inventory, orderCxt, ref _codeProcessResult);
            CalculatePackets(orderCxt);
            _output.CommandShowOrder(instanceId, orderCxt.ShowOrderPack);
            _codeProcessResult = WriteMessage.MakeAction("{0} добавлен", inventory, null,
                MainLogicMessage.MessageTypes.Information, _codeProcessResult, WriteMessage.MsgActions.Append);
        }

        void ProcessInvalidCode()
        {
            _codeProcessResult = ProcessInvalidCode(_codeProcessResult, Code, _storeCodeType);
        }

        /// <summary>
        /// Appends a wrong-code error with the code and its parsed type; used for code types the
        /// opened order does not accept.
        /// </summary>
        static MainLogicMessage ProcessInvalidCode
            (MainLogicMessage cpResult, string code, CodeTypes storeCodeType)
        {
            var msg =
                WriteMessage.MakeAction("Неверный код \"{0}\" (типа \"{1}\").", code,
                    storeCodeType, MainLogicMessage.MessageTypes.Error,
                    cpResult, WriteMessage.MsgActions.Append);
            return msg;
        }

        void CodePrintMessageExecuteCode()
        {
            _codeProcessResult = PrintMessage.MakeAction(_codeProcessResult, _output, InstanceId);
        }

        void CodeActivityIdleInitExecuteCode()
        {
            // Idle entry: the order is hidden and the message from the previous state is printed
            // before the context is cleared, so close, cancel and error texts still reach the
            // screen. A new organisation context is then built and the authorised context text
            // shown.
            _output.CommandHideOrder(InstanceId);
            _codeProcessResult = PrintMessage.MakeAction(_codeProcessResult, _output, InstanceId);
            _orderCxt = null;
            InitStateObjectsToNull();
            CreateProcatContext();
            _output.CommandShowAutohirizedContext(InstanceId, MsgAuthContext);
        }

        void IdleEventUnknown()
        {
            // Shared by every idle self-loop: appends the wrong-code message with the code and its
            // type and prints it at once.
            _codeProcessResult = WriteMessage.MakeAction(Belvinix.Core.Properties.Resources.ProcatMainLogic_CodeMsgWrongCodeExecuteCode, Code,
                _storeCodeType, MainLogicMessage.MessageTypes.Error, _codeProcessResult, WriteMessage.MsgActions.Append);
            _codeProcessResult = PrintMessage.MakeAction(_codeProcessResult, _output, InstanceId);
        }

        void IdleEventInventory()
        {
            // ProcessIfInventoryCode queues the exit trigger on success; otherwise the message is
            // printed and an exception is thrown out of the transition action.
            var isInv = ProcessIfInventoryCode();
            if (isInv)
                return;
            _codeProcessResult = PrintMessage.MakeAction(_codeProcessResult, _output, InstanceId);
            throw new Exception("Сброс в Idle");
        }

        void IdleEventSuperAccount()
        {
            // A client card whose owner is operatable becomes _storeClient; otherwise the message
            // is printed and OnMessage is queued.
            var isSuperAcc = ProcessIfSuperAccountCode();
            if (isSuperAcc)
                return;
            _codeProcessResult = PrintMessage.MakeAction(_codeProcessResult, _output, InstanceId);
            DoTransition("OnMessage");
        }

        /// <summary>
        /// The result is ignored; _storeClient was already set from the same card by
        /// ProcessIfInventoryCode.
        /// </summary>
        void IdleEventSuperAccount2()
        {
            ProcessIfSuperAccountCode();
        }

        void InitStateWaitForCashierExecuteCode()
        {
            // Waiting is skipped when it is not allowed or no cashier was called; otherwise the
            // message is printed and the state loops on OnShowMessage until a cashier-allow or
            // cancel code arrives.
            var skip = !IsCashierWaitingAllowed || !_orderCxt.WasCashierCall;
            if (skip)
            {
                DoTransition("OnNoNeedCashierWait");
                return;
            }
            _codeProcessResult = WriteMessage.MakeAction(Belvinix.Core.Properties.Resources.ProcatMainLogic_CodeMsgWaitCashierExecuteCode,
                    MainLogicMessage.MessageTypes.Information, _codeProcessResult, WriteMessage.MsgActions.Append);
            _codeProcessResult = PrintMessage.MakeAction(_codeProcessResult, _output, InstanceId);
            DoTransition("OnShowMessage");
        }

        bool ProcessIfSuperAccountCode()
        {
            // Organisation cards replace the accumulated message with a warning; other
            // non-operatable owners return false with no message.
            if (_cardStore.Owner.IsOperatable)
            {
                _storeClient = _cardStore.Owner;
                return true;
            }
            if (_cardStore.Owner.IsOrganization)
            {
                var messageText = Belvinix.Core.Properties.Resources.ProcatMainLogic_CodeMsgOwnerNotClientExecuteCode_OrganizationsCard;
                _codeProcessResult = WriteMessage.MakeAction(messageText,
                    MainLogicMessage.MessageTypes.Warning, _codeProcessResult, WriteMessage.MsgActions.Set);
            }
            return false;
        }

        bool ProcessIfInventoryCode()
        {
            var sa = _inventoryStore.Owner;

            if (sa.IsOperatable) // инвентарь у клиента
            {
                // Inventory held by an operatable owner opens an order for that owner through the
                // first card found on the owner's account; without a card the order cannot open.
                _cardStore = _inventoryStore.Owner.FindFirst<Card>();
                if (_cardStore != null)
                {
                    _storeClient = _cardStore.Owner;
                    _codeProcessResult =
                        WriteMessage.MakeAction(Belvinix.Core.Properties.Resources.ProcatMainLogic_CopyCardOwnerToOrderAndWriteMsg_OrderOpened,
                                                MainLogicMessage.MessageTypes.Information,
                                                _codeProcessResult,
                                                WriteMessage.MsgActions.Append);
                    DoTransition("OnInventoryCodeOwnerClient");
                    return true;
                }
                _codeProcessResult = WriteMessage.MakeAction(Belvinix.Core.Properties.Resources.ProcatMainLogic_CodeMsgNoCardExecuteCode_ClientHasNoCard,
                    MainLogicMessage.MessageTypes.Error, _codeProcessResult, WriteMessage.MsgActions.Append);
                return false;
            }

            // Organisation inventory shows its description and prices through
            // InventoryDescForStore and goes back to idle.
            if (sa.IsOrganization) // у организации
            {
                _output.CommandShowInventoryInfo(InstanceId, InventoryDescForStore);
                _codeProcessResult = WriteMessage.MakeAction(Belvinix.Core.Properties.Resources.ProcatMainLogic_CodeMsgInvShow1ExecuteCode_InventoryInfoShown,
                    MainLogicMessage.MessageTypes.Information, _codeProcessResult, WriteMessage.MsgActions.Append);
                DoTransition("OnInventoryCodeOwnerOrg");
                return true;
            }

            // An owner that is neither organisation nor client gets a warning with the code. In
            // every false case no trigger is queued.
            if (!sa.IsOrganization && !sa.IsClient)
            {
                // не организации и не клиента -> списан
                _codeProcessResult = WriteMessage.MakeAction(Belvinix.Core.Properties.Resources.ProcatMainLogic_CodeMsgDeactivatedInvExecuteCode,
                    Code, null, MainLogicMessage.MessageTypes.Warning,
                    _codeProcessResult, WriteMessage.MsgActions.Append);
            }

            return false;
        }

        void ProcessIfNeedOrderCloseExecuteCode()
        {
            // Runs after every wrapped handler. Without the close flag it only prints. With it,
            // the order is refused when IsDenyCloseOrderByPledge holds: pledges not automatic,
            // something pending and a required pledge missing. Otherwise SetValidSaInOrder
            // revalidates and stamps the time, an automatic pledge is taken when due, the order is
            // processed into OrderStack, the cashier call is decided, and OnNeedOrderClose moves
            // to waiting.
            if (!_orderCloseFlag)
            {
                _codeProcessResult = PrintMessage.MakeAction(_codeProcessResult, _output, InstanceId);
                DoTransition("OnShowMessage");
                return;
            }
            // проверяем на обязательный залог
            if (IsDenyCloseOrderByPledge())
            {
                _codeProcessResult = WriteMessage.MakeAction("Выполнить заказ нельзя: клиент не сдал залог.", MainLogicMessage.MessageTypes.Error,
                                             _codeProcessResult, WriteMessage.MsgActions.Append);
                _codeProcessResult = PrintMessage.MakeAction(_codeProcessResult, _output, InstanceId);
                DoTransition("OnShowMessage");
                return;
            }

            //Произвести выборку корректных  Суперчетов точки (пока что без организации)

            // Устанавливаем в ордерконтекст текущее время
            SetValidSaInOrder(_orderCxt);

            // выполнение автоматической выдачи залога
            if (IsAutoPledges() && IsNeedAutoStoredPledgeGet(_orderCxt))
            {
                // Taken before processing, and only when pledges are automatic and
                // IsNeedAutoStoredPledgeGet holds; its exceptions propagate to the wrapper.
                _codeProcessResult = GetStoredPledge(_orderCxt.Client, _codeProcessResult);
            }
            DoProcessOrder(_orderCxt, _procatCxt);
            // CalcCashierCall can still throw NotEnoughMoneyException here, and then
            // OnNeedOrderClose is not queued.
            CalcCashierCall(_orderCxt);
            DoTransition("OnNeedOrderClose");
        }

        void DropOrderCloseFlag()
        {
            _orderCloseFlag = false;
        }

        // Метод последовательного вызова действий обработки заказа с одновременной
        // заменой кодов ошибок на сообщения
        void CodeFaultHandlersSeqSubstituteExec(Action codeProcessAction)
        {
            // Clearing the flag first means only the handler run in this call can request closing.
            try
            {
                DropOrderCloseFlag();
                if (codeProcessAction != null)
                    codeProcessAction();
                ProcessIfNeedOrderCloseExecuteCode();
            }
            catch (Exception ex1)
            {
                try
                {
                    // On failure the order is rebuilt from fresh objects, dropping the changes
                    // made by the failed step; without an order context only the message is shown.
                    if (_orderCxt != null)
                    {
                        ResetObjectModel();
                    }

                    _codeProcessResult = WriteMessage.MakeAction(
                        "Ошибка. Причина:",
                        null, null, MainLogicMessage.MessageTypes.Information,
                        _codeProcessResult, WriteMessage.MsgActions.Set);
                    _codeProcessResult = WriteExceptionMessage.MakeAction(ex1, _codeProcessResult, WriteMessage.MsgActions.Append);
                    if (_orderCxt != null)
                        _output.CommandShowOrder(InstanceId, _orderCxt.ShowOrderPack);
                    else
                        _output.CommandHideOrder(InstanceId);
                    // The message is sent directly and then also passed to PrintMessage, before
                    // the OnShowMessage loop.
                    _output.CommandShowMessage
                        (InstanceId,
                         new MainLogicMessage(_codeProcessResult.Message,
                                              _codeProcessResult.MessageType));
                    _codeProcessResult = PrintMessage.MakeAction(_codeProcessResult, _output, InstanceId);
                    DoTransition("OnShowMessage");
                }
                catch (Exception ex1Prim)
                {
                    // If recovery fails too, the message is replaced and OnIdle abandons the
                    // order.
                    _codeProcessResult = WriteMessage.MakeAction("Ошибка восстановления. Причина:",
                        MainLogicMessage.MessageTypes.Information, null, WriteMessage.MsgActions.Set);
                    _codeProcessResult = WriteExceptionMessage.MakeAction(ex1Prim, _codeProcessResult, WriteMessage.MsgActions.Append);
                    DoTransition("OnIdle");
                }
            }
        }
        #endregion
    }
}
