/*
 * Runs a BackgroundWorker's DoWork handler repeatedly on a timer and skips ticks while a previous
 * run is still busy. The constructor wires both handlers and starts the timer at once, and
 * RestartTimer later changes the period in seconds.
 */
using System;
using System.ComponentModel;
using System.Timers;

namespace common
{
    public class timedBGWorker
    {

        Timer m_timer = new Timer();
        BackgroundWorker m_BGWorker = new BackgroundWorker();

        public timedBGWorker(DoWorkEventHandler doWorkEH, RunWorkerCompletedEventHandler runWorkerCompletedEH, double interval)
        {
            m_BGWorker.DoWork += doWorkEH;
            m_BGWorker.RunWorkerCompleted += runWorkerCompletedEH;
            m_timer.Elapsed += new ElapsedEventHandler(RunBGworker); // every interval msec the worker is run on a new thread             

            // Timer.Interval must be above zero, so 0 is raised to 1; the value is used here as
            // milliseconds.
            if (interval == 0)
            {
                interval = 1;
            }

            m_timer.Interval = interval; 
            m_timer.Start();
            Logger.Instance.write("BGWorker started. next time to check, in " + interval + " secs");
        }

        public void RunBGworker(object source, ElapsedEventArgs e)
        {
            // RunWorkerAsync throws if the worker is already running, so a tick that overlaps a
            // run is dropped.
            if (!m_BGWorker.IsBusy)
            {
                m_BGWorker.RunWorkerAsync();               
            }             
        }

        public void RestartTimer(int secsForNextCheck)
        {
            if (secsForNextCheck == 0)
            {
                secsForNextCheck = 1;
            }

            // Seconds become milliseconds, so 5 gives 5000, and the timer keeps running with the
            // new period.
            m_timer.Interval = 1000 * System.Convert.ToDouble(secsForNextCheck);
            Logger.Instance.write("restarting timer. next check in " + secsForNextCheck + " secs");
        }
    }
}
