/*
 * Slides a control's center along a path: Move precomputes per-step X and Y tables and starts the
 * base timer, and each timer tick centers the control on the next table entry.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

namespace SkyBook
{
	public class MoveAnimatedEffect:AnimatedEffect
	{
		int[] m_nXs;
		int[] m_nYs;

		public MoveAnimatedEffect() : base()
		{
		}

		public void Move(Control ctrl,int x1,int y1,int x2,int y2,int steps,
			AnimatedMotions type)
		{
			Debug.Assert( ctrl != null );
			Debug.Assert( steps >= 1 );

			DestinationControl = ctrl;

			m_nXs = Precalculate( x1, x2, steps, type );
			m_nYs = Precalculate( y1, y2, steps, type );
			
			m_nCurrentStep = 0;

			m_nSteps = steps;

			// Coordinates are centers, so half the width and height are subtracted to get the
			// top-left Location.
			ctrl.Location = new Point( x1-ctrl.Width/2,y1-ctrl.Height/2 );
			Start();
		}

		protected override
		void TimerEventProcessor(Object myObject,EventArgs myEventArgs)
		{
			m_nCurrentStep ++;

			// Tick n uses entry n-1, covering indices 0 to steps-1; the next tick stops and raises
			// the event.
			if( m_nCurrentStep > m_nSteps )
			{
				Stop();
				TriggerEvent();
			}
				// if we have finished, stop
			else
			{
				try
				{
					m_Control.Location = new Point(
						m_nXs[m_nCurrentStep-1]-m_Control.Width/2,
						m_nYs[m_nCurrentStep-1]-m_Control.Height/2
						);
				}
				catch
				{
				}
			}

		}

	}
}
