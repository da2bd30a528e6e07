using System;
using Windows.UI.Xaml;
using System.Collections.Generic;


namespace ManagedUtils
{
    /// <summary>
    /// Detects single taps. A tap is one pointer released within MaxPressTime, moving less than
    /// MaxTapSlop on each axis. It is confirmed only if MaxDoubleTapTime passes with no new press.
    /// A tap whose press came during that wait raises nothing.
    /// </summary>
    public class TapRecognizer
    {
        #region public api
        public event EventHandler<EventArgs> OnSingleTapConfirmed;

        public TapRecognizer()
        {
            m_timer = new DispatcherTimer();
            // 2,000,000 ticks is 200 ms. The MaxDoubleTapTime setter below overwrites this.
            m_timer.Interval = new TimeSpan(2000000);    // set it to be real tiny before we change the interval
            m_timer.Tick += m_timer_Tick;

            m_waitingOnSingleTapConfirmation = false;

            m_pressPoint = new TapPoint();

            m_activePointers = new HashSet<int>();

            // Must run after m_timer exists, because this setter writes the timer's interval.
            MaxDoubleTapTime    = DEFAULT_MAX_DOUBLE_TAP_TIME_MILLIS;
            MaxPressTime        = DEFAULT_MAX_PRESS_TIME;
            MaxTapSlop          = DEFAULT_MAX_SLOP;
        }

        public void OnPress(double x, double y, int id, int timestamp)
        {
            // Any new press cancels a pending confirmation. The flag is cleared below, so the
            // earlier single tap is never reported.
            m_timer.Stop();

            m_activePointers.Add( id );

            if( m_activePointers.Count == 1 )
            {
                // Passing the waiting flag marks this press as the second tap of a possible double
                // tap.
                m_pressPoint.init(x,y,id,timestamp, m_waitingOnSingleTapConfirmation);
            }
            else    // 2 pointers => pinch
            {            
                // Invalidating makes the release checks fail, so a multi-pointer gesture never
                // counts as a tap, even after the extra pointers lift.
                m_pressPoint.invalidate();
            }

            m_waitingOnSingleTapConfirmation = false;
        }

        public void OnRelease(double x, double y, int id, int timestamp)
        {
            // While a confirmation is pending, a release is ignored entirely, and its id is not
            // removed from m_activePointers.
            if( m_waitingOnSingleTapConfirmation ) // interrupt single tap time
                return;

            m_activePointers.Remove( id );

            if(  (m_activePointers.Count == 0) &&    // make sure that no other pointers exist during this tap
                m_pressPoint.isValid &&              // make sure we aren't acting on an invalid tap point
                id == m_pressPoint.id &&             // make sure we aren't doing this for a different touch
                timestamp - m_pressPoint.timestamp <= MaxPressTime ) // make sure touch not too long
            {
                double dx = Math.Abs( x - m_pressPoint.x );
                double dy = Math.Abs( y - m_pressPoint.y );

                // The comparison is strict, so movement of exactly MaxTapSlop (default 15) is
                // rejected.
                if( dx < MaxTapSlop && dy < MaxTapSlop ) // and that we are in proper acceptable region
                {
                    tapDetected( m_pressPoint.canBeDoubleTap );
                }
            }
        }

        public int MaxPressTime
        {
            get;
            set;
        }

        public int MaxDoubleTapTime
        {
            get
            {
                if( m_timer != null &&
                    m_timer.Interval != null) // renormailzing this to match Android's ViewConfiguration.getDoubleTapTimeout, which is in milliseconds
                {
                    // Whole milliseconds, with any fractional part truncated.
                    return (int)m_timer.Interval.TotalMilliseconds;
                }

                return DEFAULT_MAX_DOUBLE_TAP_TIME_MILLIS;
            }

            set
            {
                // The value is in milliseconds. For example, 200 gives 2,000,000 ticks.
                m_timer.Interval = new TimeSpan(value * TimeSpan.TicksPerMillisecond); // renormailzing this to match Android's ViewConfiguration.getDoubleTapTimeout, which is in milliseconds
            }
        }
        public int MaxTapSlop
        {
            get;
            set;
        }
        #endregion

        #region private api

        // For readability
        private  void tapDetected(bool doubleTap)
        {
            // The second tap of a double tap starts no confirmation and raises no event.
            if (false == doubleTap)
            {
                m_waitingOnSingleTapConfirmation = true;
                m_timer.Start(); // start single tap confirmation time
            }
        }

        private class TapPoint
        {
            public void init(double _x, double _y, int _id, int _timestamp, bool _canBeDouble)
            {
                x = _x;
                y = _y;
                id = _id;
                timestamp = _timestamp;
                canBeDoubleTap = _canBeDouble;
                isValid = true;
            }

            public void invalidate()
            {
                canBeDoubleTap = false;
                // Placeholder values. OnRelease relies on isValid, not on these.
                x = -1;
                y = -1;
                timestamp = -1;
                id = -1;
                isValid = false;
            }

            public bool canBeDoubleTap;
            public double x;
            public double y;
            public int timestamp;
            public int id;
            public bool isValid;
        }

        private const int DEFAULT_MAX_DOUBLE_TAP_TIME_MILLIS = 200;
        private const int DEFAULT_MAX_PRESS_TIME = 200;
        private const int DEFAULT_MAX_SLOP = 15;

        private DispatcherTimer m_timer;
        private bool m_waitingOnSingleTapConfirmation;

        private TapPoint m_pressPoint;
        private HashSet<int> m_activePointers;

        private void m_timer_Tick(object sender, object e)
        {
            // Stopped on every tick, so each Start yields at most one confirmation.
            m_timer.Stop();

            if( m_waitingOnSingleTapConfirmation) // only if we didn't get another tap in that time
            {
                m_waitingOnSingleTapConfirmation = false;

                var handler = OnSingleTapConfirmed;
                if( handler != null)
                {
                    handler( this, new EventArgs());
                }
            }
        }
        #endregion
    }
}
