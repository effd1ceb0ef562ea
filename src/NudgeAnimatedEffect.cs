/*
 * Shakes a control back and forth along one axis with shrinking swings by chaining three-step
 * moves. The constructor starts the first move. Each time the move effect raises its state-changed
 * event, the next move begins in the opposite direction, until the step count passes the iteration
 * count. The swing offsets telescope, so the targets sum to zero and the control ends where it
 * started.
 */
using System.Windows.Forms;

namespace SkyBook
{
    class NudgeAnimatedEffect
    {
        const float attenuationFactor = 0.5f;

        MoveAnimatedEffect moveEffect;
        Control nudgeCtrl;
        AnimatedMotions amType;
        NudgeDirection nudgeDir;

        int iniAmplitude;
        int currAmplitude;
        int nudgeIteration;
        int currStep = 0;
        int displacementFromEdge = 0;
        int lastDisplacementFromEdge = 0;

        public NudgeAnimatedEffect(Control ctrl, int amplitude, int iteration, AnimatedMotions type, NudgeDirection nd)
        {
            
            nudgeCtrl = ctrl;
            iniAmplitude = amplitude;
           
            // Starts at twice the amplitude, so the first halving in Nudge yields exactly the
            // given amplitude.
            displacementFromEdge = (int)(iniAmplitude/attenuationFactor);

            nudgeIteration = iteration;
            amType = type;
            nudgeDir = nd;

            moveEffect = new MoveAnimatedEffect();
            moveEffect.StateChangedEvent += new AnimationStateChangedEventHandler(MoveFinished);
           
            Nudge();
        }

        void MoveFinished(object sender)
        {
            // After iteration+1 moves, currStep exceeds nudgeIteration and the chain ends.
            if (currStep > nudgeIteration)
                return;

            Nudge();
        }

        void Nudge()
        {
            int currentCenterX = nudgeCtrl.Location.X + (nudgeCtrl.Width / 2);
            int currentCenterY = nudgeCtrl.Location.Y + (nudgeCtrl.Height / 2);

            // Each swing covers the previous swing's leftover plus a new halved offset, and the
            // final swing only takes back the leftover. For example, with amplitude 10 and
            // iteration 2 the swings are 10, then 15 back, then 5, which nets zero.
            if (currStep < nudgeIteration)
            {
                displacementFromEdge = (int)(displacementFromEdge * attenuationFactor);
                currAmplitude = lastDisplacementFromEdge + displacementFromEdge;
                lastDisplacementFromEdge = displacementFromEdge;
            }
            else
            {
                currAmplitude = lastDisplacementFromEdge;
            }

            switch (nudgeDir)
            {
                case NudgeDirection.Left:
                    // The Left case moves toward positive X, and each move takes three timer
                    // steps.
                    moveEffect.Move(nudgeCtrl, currentCenterX, currentCenterY, currentCenterX + currAmplitude, currentCenterY, 3, amType);
                    nudgeDir = NudgeDirection.Right;
                    break;
                case NudgeDirection.Right:
                    moveEffect.Move(nudgeCtrl, currentCenterX, currentCenterY, currentCenterX - currAmplitude, currentCenterY, 3, amType);
                    nudgeDir = NudgeDirection.Left;
                    break;
                case NudgeDirection.Up:
                    moveEffect.Move(nudgeCtrl, currentCenterX, currentCenterY, currentCenterX, currentCenterY + currAmplitude, 3, amType);
                    nudgeDir = NudgeDirection.Down;
                    break;
                case NudgeDirection.Down:
                    moveEffect.Move(nudgeCtrl, currentCenterX, currentCenterY, currentCenterX, currentCenterY - currAmplitude, 3, amType);
                    nudgeDir = NudgeDirection.Up;
                    break;
            }
            currStep++;
        }
    }
}
