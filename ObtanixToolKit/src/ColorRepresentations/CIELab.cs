using System;

namespace Obtanix.ToolKit.ColorRepresentations
{
    /// <summary>
    /// A colour in CIE L*a*b* space, with the CIEDE2000 colour difference.
    /// </summary>
    public struct CIELab
    {
        public double L { get; set; }

        public double A { get; set; }

        public double B { get; set; }

        public CIELab(double l, double a, double b) : this()
        {
            L = l;
            A = a;
            B = b;
        }

        public static readonly CIELab Empty = new CIELab();

        /// <summary>
        /// CIEDE2000 difference (kL = kC = kH = 1): 0 for equal colours, about 100 between black and white.
        /// </summary>
        public static double GetDistanceBetweenCie2000(CIELab lab1, CIELab lab2)
        {
            double c1 = Math.Sqrt(lab1.A * lab1.A + lab1.B * lab1.B);
            double c2 = Math.Sqrt(lab2.A * lab2.A + lab2.B * lab2.B);
            double cMean7 = Math.Pow((c1 + c2) / 2, 7);
            double g = 0.5 * (1 - Math.Sqrt(cMean7 / (cMean7 + Math.Pow(25, 7))));
            double a1 = (1 + g) * lab1.A;
            double a2 = (1 + g) * lab2.A;
            double c1p = Math.Sqrt(a1 * a1 + lab1.B * lab1.B);
            double c2p = Math.Sqrt(a2 * a2 + lab2.B * lab2.B);
            double h1p = Hue(a1, lab1.B);
            double h2p = Hue(a2, lab2.B);

            double dLp = lab2.L - lab1.L;
            double dCp = c2p - c1p;
            double dhp = 0;
            if (c1p * c2p != 0)
            {
                dhp = h2p - h1p;
                if (dhp > 180) dhp -= 360;
                else if (dhp < -180) dhp += 360;
            }
            double dHp = 2 * Math.Sqrt(c1p * c2p) * Math.Sin(ToRadians(dhp / 2));

            double lMean = (lab1.L + lab2.L) / 2;
            double cMeanP = (c1p + c2p) / 2;
            double hMeanP = h1p + h2p;
            if (c1p * c2p != 0)
            {
                if (Math.Abs(h1p - h2p) <= 180) hMeanP /= 2;
                else hMeanP = hMeanP < 360 ? (hMeanP + 360) / 2 : (hMeanP - 360) / 2;
            }

            double t = 1 - 0.17 * Math.Cos(ToRadians(hMeanP - 30)) + 0.24 * Math.Cos(ToRadians(2 * hMeanP))
                       + 0.32 * Math.Cos(ToRadians(3 * hMeanP + 6)) - 0.20 * Math.Cos(ToRadians(4 * hMeanP - 63));
            double dTheta = 30 * Math.Exp(-Math.Pow((hMeanP - 275) / 25, 2));
            double cMeanP7 = Math.Pow(cMeanP, 7);
            double rC = 2 * Math.Sqrt(cMeanP7 / (cMeanP7 + Math.Pow(25, 7)));
            double lMean50 = (lMean - 50) * (lMean - 50);
            double sL = 1 + 0.015 * lMean50 / Math.Sqrt(20 + lMean50);
            double sC = 1 + 0.045 * cMeanP;
            double sH = 1 + 0.015 * cMeanP * t;
            double rT = -Math.Sin(ToRadians(2 * dTheta)) * rC;

            double l = dLp / sL, c = dCp / sC, h = dHp / sH;
            return Math.Sqrt(l * l + c * c + h * h + rT * c * h);
        }

        private static double Hue(double a, double b)
        {
            if (a == 0 && b == 0) return 0;
            double h = Math.Atan2(b, a) * 180 / Math.PI;
            return h < 0 ? h + 360 : h;
        }

        private static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180;
        }
    }
}
