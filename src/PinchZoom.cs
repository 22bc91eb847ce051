/*
 * Computes two-finger pinch gestures: a zoom ratio from the finger spacing now versus before, and
 * the shift an object needs to stay under the fingers while scaled. The Point overloads turn
 * Silverlight points into XNA vectors, take each finger's movement as current minus previous
 * position, and forward to the Vector2 overloads, which rebuild previous positions from those
 * deltas.
 */
using System.Windows;
using Microsoft.Xna.Framework;

namespace PrivateCamera
{
    public static class PinchZoom
    {
        public static float GetScaleFactor(Point p1, Point p2, Point oldP1, Point oldP2)
        {
            Vector2 delta1;   // First finger's move
            Vector2 delta2;   // Second finger's move

            Vector2 position1 = new Vector2((float)p1.X, (float)p1.Y);
            Vector2 position2 = new Vector2((float)p2.X, (float)p2.Y);

            Vector2 oldPosition1 = new Vector2((float)oldP1.X, (float)oldP1.Y);
            Vector2 oldPosition2 = new Vector2((float)oldP2.X, (float)oldP2.Y);

            delta1 = position1 - oldPosition1;
            delta2 = position2 - oldPosition2;

            return GetScaleFactor(position1, position2, delta1, delta2);

        }
        /// <summary>
        /// Returns current spacing over previous spacing; fingers 100 apart now and 50 apart before
        /// give 2.0, while pinching in from 100 to 50 gives 0.5.
        /// </summary>
        public static float GetScaleFactor(Vector2 position1, Vector2 position2, Vector2 delta1, Vector2 delta2)
        {
            // Calculate the old finger positions
            Vector2 oldPosition1 = position1 - delta1;
            Vector2 oldPosition2 = position2 - delta2;

            float distanceMove = Vector2.Distance(position1, position2);
            float distanceOld = Vector2.Distance(oldPosition1, oldPosition2);


            // A zero spacing would divide by zero or collapse the scale to zero, so coincident
            // fingers mean no zoom.
            if (distanceOld == 0 || distanceMove == 0)
                return 1.0f;

            return distanceMove / distanceOld;
        }

        /// <summary>
        /// Each finger's previous offset to objectPos is scaled and reapplied from that finger's
        /// new position; the two results are averaged into a target, and the offset from objectPos
        /// to it is returned.
        /// </summary>
        public static Vector2 GetTranslationDelta(Vector2 position1, Vector2 position2, Vector2 delta1, Vector2 delta2, Vector2 objectPos, float scaleFactor)
        {
            // Calculate the old finger positions
            Vector2 oldPosition1 = position1 - delta1;
            Vector2 oldPosition2 = position2 - delta2;

            // Calculate the target position 
            Vector2 p1 = position1 + (objectPos - oldPosition1) * scaleFactor;
            Vector2 p2 = position2 + (objectPos - oldPosition2) * scaleFactor;

            Vector2 targetPos = (p1 + p2) / 2.0f;

            return (targetPos - objectPos);
        }
    


        public static Vector2 GetTranslationDelta(Point p1, Point p2, Point oldP1, Point oldP2, Point pos, float scaleFactor)
        {
            Vector2 delta1;   // First finger's move
            Vector2 delta2;   // Second finger's move

            Vector2 position1 = new Vector2((float)p1.X, (float)p1.Y);
            Vector2 position2 = new Vector2((float)p2.X, (float)p2.Y);

            Vector2 oldPosition1 = new Vector2((float)oldP1.X, (float)oldP1.Y);
            Vector2 oldPosition2 = new Vector2((float)oldP2.X, (float)oldP2.Y);

            delta1 = position1 - oldPosition1;
            delta2 = position2 - oldPosition2;

            Vector2 objectPos = new Vector2((float)pos.X, (float)pos.Y);

            return GetTranslationDelta(position1, position2, delta1, delta2, objectPos, scaleFactor);

        }

    }
}
