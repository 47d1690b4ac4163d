/*
 * State of one card presentation at a reader as it moves through access and completion. The
 * constructors record the reader, card and pass time and stamp a creation time; callers then set
 * CurrAction and Result, which IsCompleted reads, while the timeout check measures age from the
 * creation stamp.
 */
using System;
using DordaRex.Hardware;
using System.Threading;

namespace DordaRex
{
    public class UnifiedPass
    {
        protected DateTime _creationTime;
	/// <summary>
	/// Milliseconds, 60 seconds by default; only the timeout constructor changes it.
	/// </summary>
	private int _actualPassTimeout = 60000;

	public UnifiedPass(IReader inReader, McuCard inCardCode, int inTimeout, DateTime inPassTime) 
		: this(inReader, inCardCode, inPassTime) { SetTimeout(inTimeout); }
	public UnifiedPass(IReader inReader, string inCardCode, DateTime inPassTime) 
		: this(inReader, new McuCard(inCardCode), inPassTime) { }

	public UnifiedPass(IReader inReader, McuCard inCardCode, DateTime inPassTime) 
	{
	    Reader = inReader; PassTime = inPassTime;
	    // Local clock at construction, kept separate from the caller's PassTime and used by the
	    // timeout check and ToString.
	    _creationTime = DateTime.Now;
	    CardData = inCardCode;
	    IsOfflinePass = false;
	    Accessed = false;
            Mediatype = null;
	}

        public Object Mediatype { get; set; }
        public IIndicateBlLib Indicate { get; set; }                // Отобразить, [TryAccess : down]
        public bool Accessed { get; set; }
        public bool ShouldGetCard { get; set; }                     // Следует взять карту
        public UPassAction CurrAction { get; set; }                 // Тип операции на текущий момент
        public bool IsOfflinePass	{get;set;}                  // Проход OFFLine
        public DateTime PassTime 	{get; set;}                 // Время прохода
	public IReader Reader 		{get;private set;}          // Откуда прошли
        public McuCard 	CardData { get; private set; }
        public Object 	PassContext 	{get;set;}                  // Дополнительные данные хранятся здесь
        public string Message;                                      // Информационное сообщение
        public UPassResult Result;                                  // Результат выполнения

        public DateTime GetCreationTime() { return _creationTime; }

        private void SetTimeout(int inTimeout) { _actualPassTimeout = inTimeout; }

	public void Clear() 
	{
	    PassContext = null;
	}  

	/// <summary>
	/// Gives "controller reader" names, or a fallback prefix when the reader or its controller is
	/// missing.
	/// </summary>
	public string GetLogName() 
	{    
	    if ( Reader != null )
	    {
		return (Reader.Controller != null) ? 
		    string.Format("{0} {1}", Reader.Controller.Name, Reader.Name)
		    : string.Format("UnifiedPass {0}", Reader.Name);
	    }        
	    return "UnifiedPass";
	}

	/// <summary>
	/// Compares by equality, not by flag test: 15 completes; 3 completes only with NoAccess,
	/// ServiceTimeout or Timeout; any other value, such as 7, does not.
	/// </summary>
	public bool IsCompleted()
	{
		if (CurrAction == UPassAction.SuccessCycle) return true;
		if (CurrAction == UPassAction.SuccessAccess)
			if (Result == UPassResult.NoAccess || Result == UPassResult.ServiceTimeout || Result == UPassResult.Timeout)
				return true;
		return false;
	}

        public override string ToString() { return string.Format("Time:{0};Card:{1};", _creationTime.ToShortTimeString(), CardData.CardCode); }

	/// <summary>
	/// Strict comparison: for a pass created at 10:00:00 with the 60000 default, a check at
	/// 10:01:00 gives exactly 60000 and false, and half a second later gives true.
	/// </summary>
	private bool IsActualTimeoutExpired(int timeout, DateTime now) 
	{ 
	    return (now - _creationTime).TotalMilliseconds > timeout;
	}

        private bool IsActualTimeoutExpired(int timeout) { return IsActualTimeoutExpired(timeout, DateTime.Now); }

        public bool IsActualTimeoutExpired() { return IsActualTimeoutExpired(_actualPassTimeout); }
    }
}
