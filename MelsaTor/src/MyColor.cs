/*
 * Holds an RGBA colour as doubles, normally 0..1. It converts from System.Drawing.Color by
 * dividing each byte by 255, and back to WPF or System.Drawing colours, or a packed BGR integer,
 * by multiplying by 255 and truncating, so 0.5 becomes 127.
 */
using System;
using System.Drawing;

namespace MelsaTor
{
    public struct MyColor
    {
        public double R, G, B, A;

        static public MyColor Gray        = new MyColor(0.5, 0.5, 0.5, 1);
	    static public MyColor White       = new MyColor(1, 1, 1, 1);
	    static public MyColor Transparent = new MyColor(0, 0, 0, 0);
	    static public MyColor Black       = new MyColor(0, 0, 0, 1);


	    public MyColor (System.Drawing.Color color)
	    {
            A = color.A / 255.0;
            R = color.R / 255.0;
            G = color.G / 255.0;
            B = color.B / 255.0;
	    }

        public MyColor (MyColor r)
	    {
            A = r.A;
            R = r.R;
            G = r.G;
            B = r.B;
	    }

        static public implicit operator MyColor (System.Drawing.Color color)
        {
            MyColor n = new MyColor();
            n.A = color.A / 255.0;
            n.R = color.R / 255.0;
            n.G = color.G / 255.0;
            n.B = color.B / 255.0;
            return n;
        }

        public MyColor (double r, double g, double b, double a)
        {
            R = r; G = g; B = b; A = a;
        }

        /// <summary>
        /// The comparison is exact. Gray holds 0.5, but a Color byte of 128 converts to 128/255 ≈
        /// 0.502, so Gray == Color.FromArgb(255,128,128,128) is false.
        /// </summary>
        static public bool operator == (MyColor a, Color b)
        {
            if ((MyColor?)a == null || b == null) return false;
            // Compares in MyColor's 0..1 range, after the same conversion as the constructor.
            return a.Equals(new MyColor(b));
        }

        static public bool operator != (MyColor a, Color b) { return !(a == b); }


	    public override bool Equals(Object obj) 
	    {
		    if (obj is MyColor)
		    {
                MyColor b = (MyColor)obj;
                // Equal only when all four doubles match exactly, with no tolerance.
                return obj != null && A == b.A && R == b.R && G == b.G && B == b.B;
		    }
		    else return base.Equals(obj);
	    }

	    public override int GetHashCode()
	    {
		    return base.GetHashCode ();
	    }

        public System.Windows.Media.Color SystemColor { get { return System.Windows.Media.Color.FromArgb((byte)(A * 255), (byte)(R * 255), (byte)(G * 255), (byte)(B * 255)); } }

	    public System.Drawing.Color SystemDrawingColor { get { return System.Drawing.Color.FromArgb((byte)(A * 255), (byte)(R * 255), (byte)(G * 255), (byte)(B * 255)); } }
        /// <summary>
        /// Packs R into bits 0–7, G into 8–15 and B into 16–23, dropping alpha. White gives
        /// 0xFFFFFF, and Gray gives 127 in each byte.
        /// </summary>
        public int BGR { get { int bgr = 0; bgr |= (int)(B * 255) << 16; bgr |= (int)(G * 255) << 8; bgr |= (int)(R * 255); return bgr; } }
    }



}
