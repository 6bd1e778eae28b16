/*
 * Builds the fixed waypoint graph once and hands the same list to every caller. The first
 * GetPoints call runs Initialize, which creates 25 points and 26 undirected links; later calls
 * return the stored list. Because the list itself is returned, any change a caller makes to it is
 * seen by all callers.
 */
using System.Collections.Generic;


namespace App.AI
{
    public static class PointsManager
    {
        static private List<Point> _points;

        static private void Initialize()
        {
            // _points doubles as the initialized flag and is only assigned after every link is
            // made.
            if (_points != null)
            {
                return;
            }
			
			
			Point point01 = new Point(-18.5f, 9.5f);
			Point point02 = new Point(-11.5f, 8.5f);
			Point point03 = new Point(-4.5f, 8f);
			Point point04 = new Point(0f, 1f);
			Point point05 = new Point(5.5f, -5.5f);
			Point point06 = new Point(10.5f, -5.5f);
			Point point07 = new Point(6.5f, -9.5f);
			Point point08 = new Point(7.5f, -15.5f);
			Point point09 = new Point(20f, -16f);
			Point point10 = new Point(20f, -20f);
			Point point11 = new Point(20.5f, -28.5f);
			Point point12 = new Point(7.5f, -20f);
			Point point13 = new Point(6f, -18f); //middle 1
			Point point14 = new Point(-1f, -20f);
			Point point15 = new Point(-6.5f, -18.5f);
			Point point16 = new Point(-11f, -19.5f);
			Point point17 = new Point(-21f, -19f);
			Point point18 = new Point(-24.5f, -17f);
			Point point19 = new Point(-28f, -17.5f);
			Point point20 = new Point(-23.5f, -7f);
			Point point21 = new Point(-31f, -7f);
			Point point22 = new Point(-20f, 2f);
			Point point23 = new Point(-24.5f, 2.5f);
			Point point24 = new Point(-22.5f, 12f);
			Point point25 = new Point(-19f, 5.5f);

			// The links form one loop, 01–05, 07, 08, 13–18, 20, 22, 25 and back to 01, with
			// branches to 06, 11, 19, 21, 23 and 24, so every point is reachable from any other.
			point01.Connect(point02);
			point02.Connect(point03);
			point03.Connect(point04);
			point04.Connect(point05);
			point05.Connect(point06);
			point05.Connect(point07);
			point07.Connect(point08);
			point08.Connect(point09);
			// This shortcut from 08 to 13 is sqrt(8.5) ≈ 2.92 long, while the detour through 09,
			// 10 and 12 starts with a 12.5-long edge, so shortest paths take this link.
			point08.Connect(point13);
			point09.Connect(point10);
			point10.Connect(point11);
			point10.Connect(point12);
			point12.Connect(point13);
			point13.Connect(point14);
			point14.Connect(point15);
			point15.Connect(point16);
			point16.Connect(point17); 
			point17.Connect(point18);
			point18.Connect(point19);
			point18.Connect(point20);
			point20.Connect(point21);
			point20.Connect(point22);
			point22.Connect(point23);
			point01.Connect(point24);
			point25.Connect(point01);
			point25.Connect(point22);

			_points = new List<Point>
			{
				point01, point02, point03, point04, point05,
				point06, point07, point08, point09, point10,
				point11, point12, point13, point14, point15,
				point16, point17, point18, point19, point20,
				point21, point22, point23, point24, point25
			};

		}

		static public List<Point> GetPoints()
        {
            Initialize();
            return _points;
        }
    }
}
