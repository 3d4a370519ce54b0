/*
 * Smooths a stroke's points. FilterPoints keeps the first and last points unchanged and replaces
 * each interior point with three filtered points, so n points (n > 2) become 3(n−2)+2. StartFilter
 * seeds the state from the first point, MoveFilter advances it for each interior point, and
 * EndFilter advances once more before the last point is copied. The state lives in fields scaled
 * by 9 and is reseeded at the start of each call.
 */
using System.Collections.Generic;
using System.Windows;

namespace LorlaVan.Client.RemoteInkClient
{
    class MovingExpAverageFilter
    {
        private double[] filtX = new double[3];
        private double[] filtY = new double[3];
        private double x1;
        private double x2;
        private double x3;
        private double y1;
        private double y2;
        private double y3;

        private void MoveFilter(double x, double y)
        {
            this.x3 = 9 * x;
            this.y3 = 9 * y;
            // After the ×9 scaling each output's weights sum to one. With input 1 every state is
            // 9, so filtX[0]=(18+9)/27=1, filtX[1]=(72+9)/81=1 and x1=(144+99)/27=9; a pen held
            // still yields points at 1.
            this.filtX[0] = ((2 * this.x1) + this.x2) / 27;
            this.filtY[0] = ((2 * this.y1) + this.y2) / 27;
            this.filtX[1] = (((4 * (this.x1 + this.x2)) + this.x3)) / 81;
            this.filtY[1] = (((4 * (this.y1 + this.y2)) + this.y3)) / 81;
            this.x1 = ((8 * (this.x1 + this.x3)) + (11 * this.x2)) / 27;
            this.filtX[2] = this.x1 / 9;
            this.y1 = ((8 * (this.y1 + this.y3)) + (11 * this.y2)) / 27;
            this.filtY[2] = this.y1 / 9;
            this.x2 = this.x3;
            this.y2 = this.y3;
        }

        private void EndFilter(double x, double y)
        {
            this.MoveFilter(x, y);
            this.filtX[2] = x;
            this.filtY[2] = y;
        }

        private void StartFilter(double x, double y)
        {
            for (int n = 0; n < 3; n++)
            {
                this.filtX[n] = 0;
                this.filtY[n] = 0;
            }
            this.x1 = this.x2 = this.x3 =  x * 9;
            this.y1 = this.y2 = this.y3 =  y * 9;
            this.filtX[0] = x;
            this.filtY[0] = y;
        }

        public Queue<Point> FilterPoints(Queue<Point> pointQ)
        {
            if (pointQ.Count <= 2)
            {
                // Two or fewer points come back as an unfiltered copy in a new queue.
                return new Queue<Point>(pointQ);
            }
            Queue<Point> list = new Queue<Point>();

            int i = 0;
            foreach (Point p in pointQ)
            {
                if (i == 0)//First Point
                {
                    list.Enqueue(p);
                    this.StartFilter(p.X, p.Y);
                }
                else if (i == pointQ.Count - 1)//Last Point
                {
                    this.EndFilter(p.X, p.Y);
                    list.Enqueue(p);
                }
                else //Intermediate Points
                {
                    // Each interior point yields three output points, which makes the stroke
                    // denser.
                    this.MoveFilter(p.X, p.Y);
                    list.Enqueue(new Point(this.filtX[0], this.filtY[0]));
                    list.Enqueue(new Point(this.filtX[1], this.filtY[1]));
                    list.Enqueue(new Point(this.filtX[2], this.filtY[2]));
                }
                i++;
			}

            return list;
        }
    }
}
