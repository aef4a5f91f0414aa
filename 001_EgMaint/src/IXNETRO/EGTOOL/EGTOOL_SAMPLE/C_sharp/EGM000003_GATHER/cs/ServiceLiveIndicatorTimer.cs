/*
 * Keeps a service live counter moving and the error flag in step with the error ID. Each timer
 * tick adds one to ServiceIndLive and sets ServiceIndError from whether ErrorID is non-zero. The
 * timer is stopped during a tick and restarted in finally, so ticks never overlap even when tag
 * writes are slow. RefleshStart and RefleshStop share a lock and a started flag, so repeated
 * starts do not restart a running timer.
 */
using System.Timers;

namespace EgMGather
{
    //===================================================================
    //
    //===================================================================
    public class ServiceLiveIndicatorTimer
    {
        bool IsStartF = false;
        object RefleshLock = new object();
        EdgeService ServiceBody;
        Timer timer;

        // コンストラクタ
        public ServiceLiveIndicatorTimer(EdgeService _body, double n)
        {
            this.ServiceBody = _body;
            // Writes 0 to the live tag at once, so ServiceIndLive and EGAPI must already exist
            // when the timer is constructed.
            this.ServiceBody.ServiceIndLive.Value = (uint)0;

            // n is the interval in milliseconds; Startup passes 1000.
            this.timer = new System.Timers.Timer(n); //実行間隔を指定
            this.timer.Elapsed += new ElapsedEventHandler(OnTimedEvent);

        }

        // タイマーイベント
        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            try
            {
                // Stopping first means the next interval is measured from the end of this tick,
                // not from its start.
                this.timer.Stop();

                // occurs when m-second has passed.
                this.ServiceBody.ServiceIndLive.Value = (uint)this.ServiceBody.ServiceIndLive.Value + 1;

                // エラー状態がなくなったら、エラーフラグを降ろす
                if ((uint)this.ServiceBody.ErrorID.Value != 0)
                {
                    // Re-derived on every tick from ErrorID, so the flag follows any change to the
                    // error ID within one interval.
                    this.ServiceBody.ServiceIndError.Value = true;

                }
                else
                {
                    this.ServiceBody.ServiceIndError.Value = false;
                }
            }
            finally
            {
                // 次実行設定
                this.timer.Start();
            }

        }

        // タイマ始動
        public void RefleshStart()
        {
            lock (RefleshLock)
            {
                // The flag makes a second start a no-op while the timer runs.
                if (!IsStartF)
                {
                    this.timer.Start();
                    IsStartF = true;
                }
            }
        }

        // タイマ停止
        public void RefleshStop()
        {
            lock (RefleshLock)
            {
                // Stopping always clears the flag, so a later RefleshStart starts the timer again.
                this.timer.Stop();
                IsStartF = false;
            }
        }



    }
}
