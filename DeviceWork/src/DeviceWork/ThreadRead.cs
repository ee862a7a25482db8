/*
 * Runs reads and writes for one device object and reports each outcome through an EventHandler
 * property, with the device as sender and an EventReadArg. StartRead builds the device from a
 * model code via DeviceInitializer.Init. The constructor wraps the worker methods for current
 * reads, writes, clock correction, archive and journal reads as ThreadStart delegates. Each worker
 * fills the shared parameter arrays in place and then raises its event once, with ErrorCode 1
 * after an exception or IsAborted after Stop. The handler properties must be set before a worker
 * runs, because each worker calls them directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using DeviceWork;
using Logging;

namespace DeviceWork
{
    public partial class ThreadRead
    {
        /// <summary>
        /// The device fills these arrays in place, and the events pass the same arrays back as
        /// their results.
        /// </summary>
        DeviceBase dev; // Прибор
        ParamVal[] currentparvals; // Что нужно считать - текущее
        ParamValArh[] arhivparvals; // Что нужно считать - архив
        JournalDataParamsArh[] journalvals; // что нужно считать - журнал
        Thread threadread;  // поток
        ThreadStart mReadCurrent;
        ThreadStart mWriteCurrent;
        ThreadStart mCorrectTimeArhiv;
        ThreadStart mReadArhiv;
        ThreadStart mReadJournal;
        
        /// <summary>
        /// Settings for CorrectTime: the first clock value to write, the pause in seconds between
        /// steps, and the step size (0 hour, 1 day, 2 month, any other value hour).
        /// </summary>
        public DateTime StartTimeCorrect;
        public int TimeSleep;
        public int StepTime;
        public ThreadRead()
        {
            mReadCurrent += new ThreadStart(ReadedCurrent);
            mWriteCurrent += new ThreadStart(WriteCurrent);
            mReadArhiv += new ThreadStart(ReadedArhiv);
            mCorrectTimeArhiv += new ThreadStart(CorrectTime);
            mReadJournal += new ThreadStart(ReadedJournal);
        }
        /// <summary>
        /// Model is written after Init, so a LoRaWAN wrapper passes it on to the driver it wraps.
        /// </summary>
        public void StartRead(SerialObbelix.IConnectorSerial ConnectSerial, ParamVal[] parvals, int model)
        {
            dev = DeviceTools.DeviceInitializer.Init(model, ConnectSerial);
            dev.Model = model;
            StartRead(ConnectSerial, parvals, dev);
        }

        /// <summary>
        /// Aborts only while the thread is Running or WaitSleepJoin. The worker's
        /// ThreadAbortException catch then raises its event with IsAborted true.
        /// </summary>
        public void Stop()
        {
            if (threadread != null)
            {
                if (threadread.ThreadState ==  ThreadState.Running || threadread.ThreadState ==  ThreadState.WaitSleepJoin)
                {
                    threadread.Abort();
                }
            }
        }
    
        /// <summary>
        /// NewCurrPars returns one result per entry in the same order. Only Time and Qualit are
        /// copied back, and Value stays as the caller set it. CorrectTime calls this repeatedly, so
        /// OnWriteCurrent fires once per step.
        /// </summary>
        void WriteCurrent()
        {
            EventReadArg res = new EventReadArg { resultcurrent = currentparvals };
            try
            {
                ParametrValue[] ret=dev.NewCurrPars(currentparvals);
               
                res.IsAborted = false;
                res.ErrorCode = 0;
                if(res != null)
                {
                    for (int i = 0; i < ret.Length;i++ )
                    {
                        currentparvals[i].val.Time = ret[i].Time;
                        currentparvals[i].val.Qualit = ret[i].Qualit;  
                    }
                    OnWriteCurrent(dev, res);
                }
            }
            catch (ThreadAbortException)
            {
                res.IsAborted = true;
                OnWriteCurrent(dev, res);
            }
            catch (Exception)
            {
                res.ErrorCode = 1;
                OnWriteCurrent(dev, res);                
            }
            
        }

        /// <summary>
        /// Steps the device clock from StartTimeCorrect towards now through currentparvals[0].
        /// Example with StepTime 1, starting three days back: it writes now-3d, now-2d and now-1d,
        /// stops once d is no longer before now, then writes the current time.
        /// </summary>
        void CorrectTime()
        {
            DateTime d = StartTimeCorrect;
            do 
	        {
                currentparvals[0].val.Value = d;
                WriteCurrent();
                // Quality other than 192 ends the stepping early, but the final write of the
                // current time still runs.
                if (currentparvals[0].val.Qualit != 192)
                    break;
                // TimeSleep is in seconds.
                Thread.Sleep(TimeSleep*1000);
                switch(StepTime)
                {
                    case 0:
                        d = d.AddHours(1);
                        break;
                    case 1:
                        d = d.AddDays(1);

                        break;
                    case 2:
                        d = d.AddMonths(1);
                        break;
                    default:
                        d = d.AddHours(1);
                        break;
                }
	        }
            while (d < DateTime.Now);
            currentparvals[0].val.Value = DateTime.Now;
            WriteCurrent();
        }
        /// <summary>
        /// For model 424 the parameters are split into three lists and read in stages. For every
        /// other model all of them are read in one call.
        /// </summary>
        void ReadedCurrent()
        {
            EventReadArg res = new EventReadArg { resultcurrent = currentparvals };
            try
            {
                //Для универсального 424 костыль
                if (dev.Model == 424)
                {
                    List<ParamVal> parU3 = new List<ParamVal>();
                    List<ParamVal> parU1 = new List<ParamVal>();
                    List<ParamVal> parOther = new List<ParamVal>();
                    foreach (ParamVal p in currentparvals)
                    {
                        // The part of NameP2 before the first dot decides the list: "K3.x" goes to
                        // parU3, "K12.x" to parU1 and "Q.x" to parOther. A "K" prefix without a
                        // number joins no list, so that entry is not read and keeps its old val.
                        string[] T = p.NameP2.Split('.');
                        if (T[0].IndexOf("K") == 0)
                        {
                            int num = 0;
                            if (Int32.TryParse(T[0].Substring(1), out num))
                            {
                                if (num < 11)
                                { parU3.Add(p); }
                                else
                                { parU1.Add(p); }
                            }
                        }
                        else
                        { parOther.Add(p); }
                    }
                    //Пробуем прочитать из U3
                    dev.GetCurrPars(parU3.ToArray());
                    // When the first parU3 result has quality 12, the remaining lists are not
                    // queried. Their entries get quality 12 with that time. The same rule applies
                    // to parU1 below.
                    if (parU3.Count>0 &&parU3[0].val.Qualit == 12)
                    {
                        foreach (ParamVal p in parU1)
                        { p.val = new ParametrValue { Time = parU3[0].val.Time, Qualit = 12 }; }
                        foreach (ParamVal p in parOther)
                        { p.val = new ParametrValue { Time = parU3[0].val.Time, Qualit = 12 }; }
                    }
                    else
                    {
                        //Пробуем прочитать из U1
                        dev.GetCurrPars(parU1.ToArray());
                        if (parU1.Count>0 &&parU1[0].val.Qualit == 12)
                        {
                            foreach (ParamVal p in parOther)
                            { p.val = new ParametrValue { Time = parU1[0].val.Time, Qualit = 12 }; }

                        }
                        else
                        {
                            //Остальные параметры
                            dev.GetCurrPars(parOther.ToArray());
                        }

                    }
                }
                else
                {
                    dev.GetCurrPars(currentparvals);
                }
                res.IsAborted = false;
                res.ErrorCode = 0;
                if(res != null)
                {
                    OnReadedCurrent(dev, res);
                }
            }
            catch (ThreadAbortException)
            {
                res.IsAborted = true;
                OnReadedCurrent(dev, res);
            }
            catch (Exception)
            {
                res.ErrorCode = 1;
                OnReadedCurrent(dev, res);
            }
            
        }


        /// <summary>
        /// Reads the archive, then keeps asking for whatever is missing up to DateEnd until nothing
        /// more is due or the meter returns nothing more.
        /// </summary>
        void ReadedArhiv()
        {
            // The first call reads the requested ranges; the loop then asks again from each
            // parameter's last record.
            EventReadArg res = new EventReadArg { resultarhiv = arhivparvals };
            try
            {
                dev.GetArhPars(arhivparvals);
                
                bool nextRead;
                do
                {
                    nextRead = false;
                    List<ParamValArh> list = new List<ParamValArh>();
                    foreach (ParamValArh p in arhivparvals)
                    {
                        // One entry is added per parameter, even when it is skipped, so list[i]
                        // stays aligned with arhivparvals[i] for the merge below.
                        ParamValArh par = new ParamValArh();
                        list.Add(par);
                        ArrayList t = p.vals as ArrayList;
                        if (t != null  && t.Count > 0)
                        {
                            ParametrValue pval = (ParametrValue)t[t.Count - 1];
                            // Clamping writes back into the caller's first request, so DateEnd
                            // never lies in the future.
                            if (arhivparvals[0].DateEnd > DateTime.Now)
                            {
                                arhivparvals[0].DateEnd = DateTime.Now;
                            }
                            // Example for hourly data: DateEnd 12:00 and last record 09:00 give a
                            // 3-hour gap, so a new request runs from 09:00:01 to 12:00.
                            TimeSpan TS = arhivparvals[0].DateEnd - pval.Time;
                            // NameP3 of the first parameter sets the period for all of them.
                            // Non-numeric text throws and ends in ErrorCode 1; unknown codes skip
                            // the parameter.
                            switch (Int32.Parse(arhivparvals[0].NameP3))
                            {
                                case 1: //почасовые
                                    if (TS.TotalHours < 1) continue;
                                    nextRead = true;
                                    // One second after the last record, so that record is not
                                    // fetched again.
                                    par.DateStart = pval.Time.AddSeconds(1);
                                    break;
                                case 2: // Суточные
                                    if (TS.TotalDays < 1) continue;
                                    nextRead = true;
                                    par.DateStart = pval.Time.AddSeconds(1);
                                    break;
                                case 3: // месячные
                                    // A monthly gap must reach the day count of DateEnd's month,
                                    // for example 30 for a 30-day month.
                                    if (TS.TotalDays < DateTime.DaysInMonth(arhivparvals[0].DateEnd.Year, arhivparvals[0].DateEnd.Month)) continue;
                                    nextRead = true;
                                    par.DateStart = pval.Time.AddSeconds(1);
                                    break;
                                case 4: // 30 минутные
                                    if (TS.TotalMinutes < 30) continue;
                                    nextRead = true;
                                    par.DateStart = pval.Time.AddSeconds(1);
                                    break;
                                default:
                                    continue;
                            }
                            // DateEnd, NameP1 and NameP3 come from the first parameter; only
                            // NameP2 comes from each parameter itself.
                            par.DateEnd = arhivparvals[0].DateEnd;
                            par.NameP1 = arhivparvals[0].NameP1;
                            par.NameP2 = p.NameP2;
                            par.NameP3 = arhivparvals[0].NameP3;
                        }
                    }

                    // The loop ends when a pass finds no gaps, or when a follow-up read brings no
                    // records: the meter has none for the gap, so asking again would not close it.
                    if (nextRead)
                    {
                        dev.GetArhPars(list.ToArray());
                        nextRead = false;
                        for (int i = 0; i < list.Count; i++)
                        {
                            ArrayList t = list[i].vals as ArrayList;
                            if (t != null && t.Count > 0)
                            {
                                ((ArrayList)arhivparvals[i].vals).AddRange(t);
                                nextRead = true;
                            }
                        }
                    }
                }
                while (nextRead);
                res.IsAborted = false;
                res.ErrorCode = 0;
                if (res != null)
                {
                    OnReadArhiv(dev, res);
                }
            }
            catch (ThreadAbortException)
            {
                res.IsAborted = true;
                OnReadArhiv(dev, res);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Ошибка чтения архива из прибора");
                res.ErrorCode = 1;
                OnReadArhiv(dev, res);
            }
        }

        /// <summary>
        /// Journals are read one after another. An exception stops the remaining ones; journals
        /// read before it keep their data, and the event reports ErrorCode 1.
        /// </summary>
        void ReadedJournal()
        {
            EventReadArg res = new EventReadArg { resultjournals = journalvals };
            try
            {
                foreach (var jr in journalvals)
                    dev.GetJournalData(jr);


                res.IsAborted = false;
                res.ErrorCode = 0;
                if (res != null)
                    OnReadJournal(dev, res);
            }
            catch (ThreadAbortException)
            {
                res.IsAborted = true;
                OnReadJournal(dev, res);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Ошибка чтения журналов из прибора");
                res.ErrorCode = 1;
                OnReadJournal(dev, res);
            }
        }



        /// <summary>
        /// Each handler is called with the device as sender and an EventReadArg holding the arrays
        /// for that kind of request.
        /// </summary>
        public EventHandler OnReadedCurrent { get; set; }

        public EventHandler OnWriteCurrent { get; set; }

        public EventHandler OnReadArhiv { get; set; }

        public EventHandler OnReadJournal { get; set; }       
    }
}
