using System;

using DeviceWork;

namespace DeviceWork
{
    /// <summary>
    /// Result of a read or write thread; only the field that matches the operation is set.
    /// </summary>
    public class EventReadArg : EventArgs
    {
        public ParamVal[] resultcurrent { get; set; } //Итог работы для текущего 
        public ParamValArh[] resultarhiv { get; set; }//Итог работы для архива
        public JournalDataParamsArh[] resultjournals { get; set; } // Итог работы для журнала
        public bool IsAborted { get; set; }
        /// <summary>
        /// 0 means success and 1 means an exception other than an abort.
        /// </summary>
        public int ErrorCode { get; set; } 
    }
}
