/*
 * Shared machinery for animating a control. A subclass overrides TimerEventProcessor to advance
 * one step per tick between Start and Stop, takes its path from Precalculate, and keeps its
 * progress in m_nCurrentStep and m_nSteps. It calls TriggerEvent to raise StateChangedEvent.
 */
using System;
using System.Windows.Forms;

namespace SkyBook
{
    public delegate void AnimationStateChangedEventHandler(object sender);

    public enum AnimatedMotions
    {
        Linear,
        Accelerated,
        Decelerated
    }

    public enum NudgeDirection
    {
        Left,
        Right,
        Up,
        Down
    }

    /// <summary>
    /// Base of the effects: a timer whose ticks go to TimerEventProcessor, and the positions of a move.
    /// </summary>
    public class AnimatedEffect
    {
        protected Control m_Control;
        protected int m_nCurrentStep;
        protected int m_nSteps;

        /// <summary>
        /// Private and given no Interval here, so every effect ticks at the Windows Forms default
        /// of 100 ms, on the UI thread.
        /// </summary>
        private Timer m_Timer = new Timer();

        public event AnimationStateChangedEventHandler StateChangedEvent;

        public AnimatedEffect()
        {
            m_Timer.Tick += new EventHandler(TimerEventProcessor);
        }

        public Control DestinationControl
        {
            get { return m_Control; }
            set { m_Control = value; }
        }

        /// <summary>
        /// The positions of the steps of a move from 'from' to 'to'; the last one is 'to'.
        /// </summary>
        protected int[] Precalculate(int from, int to, int steps, AnimatedMotions type)
        {
            // A steps value of 0 gives an empty array; t runs over i/steps, so the last entry uses
            // t = 1 and lands exactly on 'to'.
            int[] positions = new int[steps];

            for (int i = 1; i <= steps; i++)
            {
                double t = (double)i / steps;
                if (type == AnimatedMotions.Accelerated)
                    t = t * t;
                else if (type == AnimatedMotions.Decelerated)
                    t = t * (2 - t);
                // Example, 0 to 90 in 3 steps: Linear gives 30, 60, 90; Accelerated (t squared:
                // 1/9, 4/9, 1) gives 10, 40, 90; Decelerated (t(2 - t): 5/9, 8/9, 1) gives 50, 80,
                // 90.
                positions[i - 1] = from + (int)Math.Round((to - from) * t);
            }
            return positions;
        }

        protected void Start()
        {
            m_Timer.Start();
        }

        protected void Stop()
        {
            m_Timer.Stop();
        }

        protected void TriggerEvent()
        {
            if (StateChangedEvent != null)
                StateChangedEvent(this);
        }

        protected virtual void TimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
        }
    }
}
