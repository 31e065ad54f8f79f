/*
 * Gathers numeric helpers for surveying and for a terrain model. The geodesy part sets ellipsoid
 * constants in a CGeoUTM, then uses them to compute meridian arc length, UTM coordinates from
 * latitude and longitude, and geocentric XYZ. Elipsoide must run before ArcoMeridiano,
 * GeograficasAUTM or Geocentricas, because those read rho, d400k, e and OBC. The plane helpers
 * find a point on an arc, min/max extents and the turn direction of three points. The terrain part
 * works on linked lists of points and triangles: it computes the bounding box into the CMDT, drops
 * near-duplicate consecutive points, sorts and merges duplicate triangles while keeping neighbour
 * links, and frees lists.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

    internal partial class Module1
    {

        /// <summary>
        /// c is an arc length and e a signed radius, both taken as absolute values; the sign of e
        /// picks the turning direction. The arc's angle is added to the azimuth from l to b, and
        /// Radiar then gets the radius and the new azimuth o.
        /// </summary>
        internal static unsafe short PuntoEnArco(CGeometria* a, double* b, double c, double e, double* l, double* n)
        {
            double o;
            double p;
            double r;
            r = c;
            p = e;
            if (r < 0)
            {
                r = r * -1;
            }
            if (p < 0)
            {
                p = p * -1;
            }
            // Arc length over radius gives the subtended angle in radians, e.g. c = 10 and e = -20
            // give s = 0.5.
            double s = r / p;
            if (e > 0)
            {
                // Math.Acos(0) * 2 is π, so s * 200 / π turns radians into gon (400 to a circle);
                // s = 0.5 adds about 31.83 gon.
                o = Acimut(a, l, b) + s * 200 / (Math.Acos(0) * 2);
                // A single subtraction of 400 brings the sum back into [0, 400) only when the
                // added angle is below a full turn.
                if (o >= 400)
                {
                    o = o - 400;
                }
            }
            else
            {
                o = Acimut(a, l, b) - s * 200 / (Math.Acos(0) * 2);
                // With a negative radius the angle is subtracted, and a negative result is moved
                // up by one full 400-gon turn.
                if (o < 0)
                {
                    o = 400 + o;
                }
            }
            Radiar(a, n, l, p, o);
            // The result is this fixed code on every path; nothing in the method returns any other
            // value.
            return 5100;
        }

        /// <summary>
        /// Each pN points to an (x, y) pair of doubles. min and max each get the per-axis minimum
        /// and maximum, so X and Y can come from different points. cuantos picks how many of p1..p4
        /// are read. For any value other than 2, 3 or 4, min and max are not written, and the
        /// method still returns true.
        /// </summary>
        internal static unsafe bool Extremos(CGeometria* a, double* p1, double* p2, double* p3, double* p4, double* min, double* max, int cuantos)
        {
            int b = cuantos;
            switch (b)
            {
                // Index 0 (*p) is X and index 1 is Y; each axis is compared on its own.
                case 2:
                    if (*p1 <= *p2)
                    {
                        double n = *p1;
                        *min = n;
                    }
                    else
                    {
                        double n = *p2;
                        *min = n;
                    }
                    if (*p1 > *p2)
                    {
                        double l = *p1;
                        *max = l;
                    }
                    else
                    {
                        double l = *p2;
                        *max = l;
                    }
                    if (p1[1] <= p2[1])
                    {
                        double e = p1[1];
                        min[1] = e;
                    }
                    else
                    {
                        double e = p2[1];
                        min[1] = e;
                    }
                    if (p1[1] > p2[1])
                    {
                        double c = p1[1];
                        max[1] = c;
                    }
                    else
                    {
                        double c = p2[1];
                        max[1] = c;
                    }
                    break;
                case 3:
                    if (*p1 <= *p2 && *p1 <= *p3)
                    {
                        *min = *p1;
                    }
                    else if (*p2 <= *p1 && *p2 <= *p3)
                    {
                        *min = *p2;
                    }
                    else
                    {
                        *min = *p3;
                    }
                    if (p1[1] <= p2[1] && p1[1] <= p3[1])
                    {
                        min[1] = p1[1];
                    }
                    else if (p2[1] <= p1[1] && p2[1] <= p3[1])
                    {
                        min[1] = p2[1];
                    }
                    else
                    {
                        min[1] = p3[1];
                    }
                    if (*p1 >= *p2 && *p1 >= *p3)
                    {
                        *max = *p1;
                    }
                    else if (*p2 >= *p1 && *p2 >= *p3)
                    {
                        *max = *p2;
                    }
                    else
                    {
                        *max = *p3;
                    }
                    if (p1[1] >= p2[1] && p1[1] >= p3[1])
                    {
                        max[1] = p1[1];
                    }
                    else if (p2[1] >= p1[1] && p2[1] >= p3[1])
                    {
                        max[1] = p2[1];
                    }
                    else
                    {
                        max[1] = p3[1];
                    }
                    break;
                case 4:
                    // The first test uses a strict < against p4. On a tie between p1 and p4 the
                    // later branches still end on p4, which holds the same value, so the minimum
                    // does not change.
                    if ((((*p1 <= *p2) && (*p1 <= *p3)) && (*p1 < *p4)))
                    {
                        *min = *p1;
                    }
                    else if ((((*p2 <= *p1) && (*p2 <= *p3)) && (*p2 <= *p4)))
                    {
                        *min = *p2;
                    }
                    else if ((((*p3 <= *p1) && (*p3 <= *p2)) && (*p3 <= *p4)))
                    {
                        *min = *p3;
                    }
                    else
                    {
                        *min = *p4;
                    }
                    if ((((*p1 >= *p2) && (*p1 >= *p3)) && (*p1 >= *p4)))
                    {
                        *max = *p1;
                    }
                    else if ((((*p2 >= *p1) && (*p2 >= *p3)) && (*p2 >= *p4)))
                    {
                        *max = *p2;
                    }
                    else if ((((*p3 >= *p1) && (*p3 >= *p2)) && (*p3 >= *p4)))
                    {
                        *max = *p3;
                    }
                    else
                    {
                        *max = *p4;
                    }
                    if ((((p1[1] <= p2[1]) && (p1[1] <= p3[1])) && (p1[1] < p4[1])))
                    {
                        min[1] = p1[1];
                    }
                    else if ((((p2[1] <= p1[1]) && (p2[1] <= p3[1])) && (p2[1] <= p4[1])))
                    {
                        min[1] = p2[1];
                    }
                    else if ((((p3[1] <= p1[1]) && (p3[1] <= p2[1])) && (p3[1] <= p4[1])))
                    {
                        min[1] = p3[1];
                    }
                    else
                    {
                        min[1] = p4[1];
                    }
                    if ((((p1[1] >= p2[1]) && (p1[1] >= p3[1])) && (p1[1] >= p4[1])))
                    {
                        max[1] = p1[1];
                    }
                    else if ((((p2[1] >= p1[1]) && (p2[1] >= p3[1])) && (p2[1] >= p4[1])))
                    {
                        max[1] = p2[1];
                    }
                    else if ((((p3[1] >= p1[1]) && (p3[1] >= p2[1])) && (p3[1] >= p4[1])))
                    {
                        max[1] = p3[1];
                    }
                    else
                    {
                        max[1] = p4[1];
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// Raises _X to the integer power _Y by square-and-multiply over the bits of |_Y|, taking
        /// the reciprocal at the end for negative exponents. Trace for 2^5: a = 101b, so b = 2,
        /// then _X = 4 (bit 0), then _X = 16 and b = 32, and a reaches 0.
        /// </summary>
        internal static double Potencia(double _X, int _Y)
        {
            uint a;
            if (_Y >= 0)
            {
                a = (uint)_Y;
            }
            else
            {
                // The unchecked negate-and-cast also covers int.MinValue: its negation wraps back
                // to int.MinValue, and reinterpreted as uint that is 2147483648, the correct
                // magnitude.
                a = unchecked((uint)(-(_Y)));
            }
            double b = 1;
            while ((true))
            {
                // An exponent of 0 leaves the low bit clear and a at 0 after the shift, so the
                // loop returns b = 1 on the first pass.
                if ((a & 1) != 0)
                {
                    b = b * _X;
                }
                a = a >> 1;
                double c;
                if (a == 0)
                {
                    if (_Y < 0)
                    {
                        // A zero base with a negative exponent gives 1 / 0, which in double
                        // arithmetic is positive infinity rather than an exception.
                        c = 1 / b;
                    }
                    else
                    {
                        c = b;
                    }
                    return c;
                }
                _X = _X * _X;
            }
        }

        /// <summary>
        /// Loads one of two reference ellipsoids: semi-major axis into rho, semi-minor axis into
        /// d400k and flattening into eps2. The true branch uses the International (Hayford) values,
        /// 1/297, and the false branch uses the WGS84 values, 1/298.257223563. It then derives the
        /// two eccentricities from the flattening.
        /// </summary>
        internal static unsafe void Elipsoide(CGeoUTM* a, bool hayford)
        {
            if (hayford)
            {
                a->rho = 6378388;
                a->d400k = 6356911.946;
                a->eps2 = 0.003367003367003367;
            }
            else
            {
                a->rho = 6378137;
                a->d400k = 6356752.314;
                a->eps2 = 0.0033528106647474805;
            }
            // First eccentricity from flattening f: e² = f(2 − f).
            a->e = Math.Sqrt(a->eps2 * (2 - a->eps2));
            // OBC is the second eccentricity, e'² = e² / (1 − e²). GeograficasAUTM multiplies it
            // by cos(latitude).
            a->OBC = Math.Sqrt(Potencia(a->e, 2) / (1 - Potencia(a->e, 2)));
        }

        /// <summary>
        /// Meridian arc length from the equator to a latitude. b is the latitude in degrees, c is
        /// the same latitude in radians, and GeograficasAUTM passes both. The series is truncated
        /// at e⁶, and the result is scaled by a-&gt;FE, which is read here and not set by
        /// Elipsoide.
        /// </summary>
        internal static unsafe double ArcoMeridiano(CGeoUTM* a, double b, double c)
        {
            double e;
            double l;
            double n;
            double o;
            double p;
            double r;
            double s;
            double t;
            double u;
            double v;
            double x;
            double y;
            double ar;
            double @as;
            double by;
            double cx;
            double cy;
            double dc;
            double @do;
            double eq;
            double hr;
            double id;
            double @if;
            double @in;
            double @is;
            double ng;
            double on;
            double @or;
            double pk;
            double rx;
            double ry;
            double rz;
            rz = a->e;
            ry = Potencia(rz, 2);
            rx = a->e;
            pk = Potencia(rx, 4);
            @or = a->e;
            // Coefficient A = 1 + 3/4 e² + 45/64 e⁴ + 175/256 e⁶. The decimal constants are those
            // fractions written out exactly.
            on = 1 + 0.75 * ry + 0.703125 * pk + 0.68359375 * Potencia(@or, 6);
            ng = a->e;
            @is = Potencia(ng, 2);
            @in = a->e;
            @if = Potencia(@in, 4);
            id = a->e;
            // Coefficient B = 3/4 e² + 15/16 e⁴ + 525/512 e⁶.
            hr = 0.75 * @is + 0.9375 * @if + 1.025390625 * Potencia(id, 6);
            eq = a->e;
            @do = Potencia(eq, 4);
            dc = a->e;
            // Coefficient C = 15/64 e⁴ + 105/256 e⁶. The next line sets D = 35/512 e⁶.
            cy = 0.234375 * @do + 0.41015625 * Potencia(dc, 6);
            cx = a->e;
            by = 0.068359375 * Potencia(cx, 6);
            @as = a->e;
            ar = Potencia(@as, 2);
            // Each coefficient is multiplied by a(1 − e²). B, C and D are also divided by 2, 4 and
            // 6, the multiples of the latitude in their sine terms.
            y = on * a->rho * (1 - ar);
            x = a->e;
            v = Potencia(x, 2);
            u = hr / 2 * a->rho * (1 - v);
            t = a->e;
            s = Potencia(t, 2);
            r = cy / 4 * a->rho * (1 - s);
            p = a->e;
            o = Potencia(p, 2);
            n = by / 6 * a->rho * (1 - o);
            // Arc = A'·φ − B'·sin 2φ + C'·sin 4φ − D'·sin 6φ. The first term converts the degree
            // argument b to radians, and the sines use the radian argument c.
            l = y * (b * (Math.Acos(0) * 2) / 180) - u * Math.Sin(2 * c) + r * Math.Sin(4 * c) - n * Math.Sin(6 * c);
            e = a->FE * l;
            return e;
        }

        /// <summary>
        /// Returns the 6-degree zone number for longitude M in degrees; the pointer argument is not
        /// read. Casting to int truncates toward zero, and adding 31 for east or 30 for west makes
        /// the result match a floor. For example, M = 2.5 gives 0 + 31 = 31, M = -3.7 gives 0 + 30
        /// = 30, and M = -8 gives -1 + 30 = 29.
        /// </summary>
        internal static unsafe short Huso(CGeoUTM* a, double M)
        {
            int c;
            if (M >= 0)
            {
                c = (short)(int)(M / 6) + 31;
            }
            else
            {
                c = (short)(int)(M / 6) + 30;
            }
            return unchecked((short)c);
        }


        /// <summary>
        /// Projects latitude and longitude (degrees) to UTM easting (seX) and northing (seY) with
        /// the classic power series in the longitude offset from the zone's central meridian. Terms
        /// go to sixth order, in the same layout as the meridian arc. The zone is written to *huso;
        /// when forzar is set, the zone already in *huso is used instead of the computed one. No
        /// false northing is added, so southern latitudes give negative northings.
        /// </summary>
        internal static unsafe void GeograficasAUTM(CGeoUTM* a, double latitud, double longitud, double* seX, double* seY, short* huso, bool forzar)
        {
            double b = latitud * (Math.Acos(0) * 2) / 180;
            double c;
            double e;
            double l;
            double n;
            double p;
            double @or;
            double pk;
            double rx;
            double ry;
            double rz;
            double sp;
            double st;
            double @add;
            double @and;
            double ckv;
            double con;
            double ddt;
            double dft;
            double dir;
            double ewf;
            double ewg;
            double ewh;
            double ewi;
            double ewj;
            double ewk;
            double ewl;
            double ewm;
            double ewn;
            double ewo;
            double ewp;
            double ewq;
            double ewr;
            double ews;
            double ewt;
            double ewu;
            double ewv;
            double eww;
            double ewx;
            double ewy;
            double ewz;
            double exa;
            double exb;
            double exc;
            double exd;
            double exe;
            double exf;
            double exg;
            double exh;
            double exi;
            double exj;
            double exk;
            double exl;
            double exm;
            double exn;
            double exo;
            double exp;
            double on;
            // The same zone rule as Huso, repeated inline.
            if (longitud >= 0)
            {
                n = (short)(int)(longitud / 6) + 31;
            }
            else
            {
                n = (short)(int)(longitud / 6) + 30;
            }
            if ((forzar))
            {
                n = *huso;
            }
            *huso = unchecked((short)(int)(n));
            // Central meridian of zone n is (n − 30)·6 − 3 degrees, e.g. zone 31 gives 3° and zone
            // 30 gives −3°, so longitud becomes the offset from it.
            longitud = longitud - ((n - 30) * 6 - 3);
            longitud = longitud * 3600;
            // The offset is turned into arc-seconds and scaled by 10⁻⁴. Every term of order k
            // below multiplies by a->e1 to the power k and by 10^(4k), from 10⁴ for k = 1 up to
            // 10²⁴ for k = 6, to undo that scaling.
            e = longitud * 0.0001;
            // c is η = e'·cos φ; its square and fourth power appear in the higher-order
            // coefficients.
            c = a->OBC * Math.Cos(b);
            exp = a->e;
            exo = Potencia(exp, 2);
            exn = Math.Sin(b);
            exm = Potencia(exn, 2);
            // l is the prime-vertical radius of curvature, a / √(1 − e² sin² φ).
            l = a->rho / Math.Sqrt(1 - exo * exm);
            // Northing starts from the meridian arc at this latitude. ArcoMeridiano gets the
            // degrees and radians forms of the same latitude and applies FE itself.
            exl = ArcoMeridiano(a, latitud, b);
            exk = Math.Cos(b);
            exj = Potencia(exk, 2);
            exi = a->e1;
            exh = Potencia(exi, 2);
            // Second-order northing coefficient, ½·ν·cos²φ·tanφ, applied to e² when seY is
            // assembled.
            exg = 0.5 * l * exj * Math.Tan(b) * exh * a->FE * 100000000.0D;
            exf = Math.Tan(b);
            exe = Potencia(exf, 2);
            exd = Potencia(c, 2);
            exc = Potencia(c, 4);
            // Fourth-order northing coefficient with (5 − t² + 9η² + 4η⁴)/24, where t = tanφ.
            exb = 0.041666666666666664 * l * Math.Pow(Math.Cos(b), 4) * Math.Tan(b) * Math.Pow(a->e1, 4) * (5 - exe + 9 * exd + 4 * exc) * a->FE * 10000000000000000.0D;
            exa = Potencia(e, 6);
            ewz = Math.Cos(b);
            ewy = Potencia(ewz, 6);
            ewx = a->e1;
            eww = Potencia(ewx, 6);
            ewv = Math.Tan(b);
            ewu = Potencia(ewv, 2);
            ewt = Math.Tan(b);
            ews = Potencia(ewt, 4);
            ewr = Potencia(c, 2);
            ewq = Math.Tan(b);
            ewp = Potencia(ewq, 2);
            ewo = Potencia(c, 2);
            // Sixth-order northing term, with the factor e⁶ already inside and the polynomial 61 −
            // 58t² + t⁴ + 270η² − 330t²η² over 720.
            ewn = 0.001388888888888889 * exa * l * ewy * Math.Tan(b) * eww * (61 - 58 * ewu + ews + 270 * ewr - 330 * ewp * ewo) * a->FE * 1E+24;
            // First-order easting coefficient ν·cosφ, multiplied by e when seX is assembled.
            ewm = l * Math.Cos(b) * a->e1 * a->FE * 10000;
            ewl = Math.Cos(b);
            ewk = Potencia(ewl, 3);
            ewj = a->e1;
            ewi = Potencia(ewj, 3);
            ewh = Math.Tan(b);
            ewg = Potencia(ewh, 2);
            ewf = Potencia(c, 2);
            // Third-order easting coefficient with (1 − t² + η²)/6.
            dir = 0.16666666666666666 * l * ewk * ewi * (1 - ewg + ewf) * a->FE * 1000000000000.0D;
            dft = Potencia(e, 5);
            ddt = Math.Cos(b);
            con = Potencia(ddt, 5);
            ckv = a->e1;
            @and = Potencia(ckv, 5);
            @add = Math.Tan(b);
            st = Potencia(@add, 2);
            sp = Math.Tan(b);
            rz = Potencia(sp, 4);
            ry = Potencia(c, 2);
            rx = Math.Tan(b);
            pk = Potencia(rx, 2);
            @or = Potencia(c, 2);
            // Fifth-order easting term, with e⁵ inside and (5 − 18t² + t⁴ + 14η² − 58t²η²)/120.
            on = 0.008333333333333333 * dft * l * con * @and * (5 - 18 * st + rz + 14 * ry - 58 * pk * @or) * a->FE * 100000000000000000000.0D;
            // Northing sums orders 0, 2, 4 and 6. Easting sums orders 1, 3 and 5 and adds the
            // 500000 false easting.
            p = Potencia(e, 2);
            *seY = exl + exg * p + exb * Potencia(e, 4) + ewn;
            *seX = ewm * e + dir * Potencia(e, 3) + on + 500000;
        }


        /// <summary>
        /// Approximate Earth-centred XYZ for latitude L and longitude M in degrees, with height
        /// zeta. The radius is not the ellipsoid formula: it falls linearly from rho at the equator
        /// to d400k at the poles, then zeta is added.
        /// </summary>
        internal static unsafe void Geocentricas(CGeoUTM* a, double L, double M, double zeta, double* RX, double* RY, double* RZ)
        {
            double b = L * (Math.Acos(0) * 2) / 180;
            double c;
            double e;
            // Longitude is negated before use, so the sign of RX is flipped compared with the
            // usual east-positive convention.
            double l = M * (Math.Acos(0) * 2) / 180 * -1;
            // |φ|·2/π goes from 0 at the equator to 1 at a pole. At φ = 90° the radius is d400k +
            // zeta.
            e = a->rho - Math.Abs(b) * (a->rho - a->d400k) * 2 / (Math.Acos(0) * 2) + zeta;
            *RZ = e * Math.Sin(b);
            // cos φ projects the radius onto the equatorial plane, which is then split into X
            // (sine) and Y (cosine) of the negated longitude.
            c = e * Math.Cos(b);
            *RX = c * Math.Sin(l);
            *RY = c * Math.Cos(l);
        }

        /// <summary>
        /// Same computation as the overload above, but the result is written into an array of at
        /// least three doubles, in X, Y, Z order.
        /// </summary>
        internal static unsafe void Geocentricas(CGeoUTM* a, double L, double M, double zeta, double* punto)
        {
            double xx;
            double yy;
            double zz;
            double b = L * (Math.Acos(0) * 2) / 180;
            double c;
            double e;

            double l = M * (Math.Acos(0) * 2) / 180 * -1;
            e = a->rho - Math.Abs(b) * (a->rho - a->d400k) * 2 / (Math.Acos(0) * 2) + zeta;
            zz = e * Math.Sin(b);
            c = e * Math.Cos(b);

            xx = c * Math.Sin(l);
            yy = c * Math.Cos(l);

            punto[0] = xx;
            punto[1] = yy;
            punto[2] = zz;
        }

        /// <summary>
        /// Stretches the bounding box in the CMDT so that it contains the point, and returns
        /// whether any of the six bounds moved. The tests are separate ifs rather than else-ifs, so
        /// one point can set both min and max of an axis; the first point after CalcularLimites's
        /// sentinels does exactly that.
        /// </summary>
        internal static unsafe bool AmpliarLimites(CMDT* a, _PUNTOS* b)
        {
            bool c = false;
            if (b->x < a->Dato_min_X)
            {
                c = true;
                a->Dato_min_X = b->x;
            }
            if (b->y < a->Dato_min_Y)
            {
                c = true;
                a->Dato_min_Y = b->y;
            }
            if (b->z < a->Dato_min_Z)
            {
                c = true;
                a->Dato_min_Z = b->z;
            }
            if (b->x > a->Dato_max_X)
            {
                c = true;
                a->Dato_max_X = b->x;
            }
            if (b->y > a->Dato_max_Y)
            {
                c = true;
                a->Dato_max_Y = b->y;
            }
            if (b->z > a->Dato_max_Z)
            {
                c = true;
                a->Dato_max_Z = b->z;
            }
            return c;
        }

        /// <summary>
        /// Recomputes the bounding box over all loose points, every contour's point chain and every
        /// level curve's point chain. It returns false and zeroes the box when nothing was found.
        /// </summary>
        internal static unsafe bool CalcularLimites(CMDT* a, _PUNTOS* inicio, _CONTORNOS* cinicio, _CURVASNIVEL* ninicio)
        {
            _PUNTOS* b;
            _CONTORNOS* c;
            _CURVASNIVEL* e;
            // Sentinels of ±1e11 ensure that the first real point replaces every bound.
            a->Dato_min_Z = 100000000000;
            a->Dato_min_Y = 100000000000;
            a->Dato_min_X = 100000000000;
            a->Dato_max_Z = -100000000000;
            a->Dato_max_Y = -100000000000;
            a->Dato_max_X = -100000000000;
            b = inicio;
            while (b != null)
            {
                AmpliarLimites(a, b);
                b = b->next;
            }
            c = cinicio;
            // Contours and level curves are lists of point lists; each inner list is reached
            // through primera_linea or cabeza.
            while (c != null)
            {
                b = c->primera_linea;
                while (b != null)
                {
                    AmpliarLimites(a, b);
                    b = b->next;
                }
                c = c->next;
            }
            e = ninicio;
            while (e != null)
            {
                b = e->cabeza;
                while (b != null)
                {
                    AmpliarLimites(a, b);
                    b = b->next;
                }
                e = e->next;
            }
            bool returnValue;
            // If min X still holds its sentinel, no point was visited, e.g. with all three lists
            // empty. Only X is checked, and the whole box is then zeroed.
            if ((a->Dato_min_X == 100000000000 || a->Dato_max_X == -100000000000))
            {
                a->Dato_max_Z = 0;
                a->Dato_max_Y = 0;
                a->Dato_max_X = 0;
                a->Dato_min_Z = 0;
                a->Dato_min_Y = 0;
                a->Dato_min_X = 0;
                returnValue = false;
            }
            else
            {
                returnValue = true;
            }
            return returnValue;
        }

        /// <summary>
        /// Walks a point list and removes any node whose x and y are each within an open interval
        /// of ±precision around the kept node before it; z is not compared. Because b does not
        /// advance after a deletion, a run of close points is measured against the first one and
        /// collapses into it. With precision 0 the strict comparisons can never hold, so nothing is
        /// removed. The result is always true.
        /// </summary>
        internal static unsafe bool BorrarRepetidos(CMDT* a, _PUNTOS* inicio, double precision)
        {
            _PUNTOS* b;
            _PUNTOS* c;
            _PUNTOS* e;

            b = inicio;
            while (b != null)
            {
                c = b->next;
                if (c == null)
                {
                    break;
                }
                if (c->x + precision > b->x && c->x - precision < b->x && c->y + precision > b->y && c->y - precision < b->y)
                {
                    // The successor is read before free so that the chain can be reconnected; its
                    // back link padre is set to the surviving node.
                    e = c->next;
                    free(c);
                    if (e != null)
                    {
                        e->padre = b;
                    }
                    b->next = e;
                }
                else
                {
                    b = b->next;
                }
            }
            return true;
        }

        /// <summary>
        /// Turn test for points b, c and e, each an (x, y) double pair. It uses the cross product
        /// of b→c and b→e: 1 for a left (counter-clockwise) turn in y-up axes and -1 for a right
        /// turn. When the points are collinear, it returns -1 if e lies behind b on any axis, 1 if
        /// c is closer to b than e, and otherwise 0.
        /// </summary>
        internal static unsafe int Orientacion(CMDT* a, double* b, double* c, double* e)
        {
            int l;
            double n;
            double o;
            double p;
            double r = *c - *b;
            p = c[1] - b[1];
            o = *e - *b;
            n = e[1] - b[1];
            // Collinear examples with b = (0,0) and c = (1,0): e = (2,0) gives 1 because 1 < 4; e
            // = (-1,0) gives -1 because r·o = -1; e = (0.5,0) gives 0.
            if (r * n > p * o)
            {
                l = 1;
            }
            else if (r * n < p * o)
            {
                l = -1;
            }
            else if (((r * o < 0) || (p * n < 0)))
            {
                l = -1;
            }
            else if (((r * r + p * p) < (o * o + n * n)))
            {
                l = 1;
            }
            else
            {
                l = 0;
            }
            return l;
        }

        /// <summary>
        /// Stable insertion sort of the doubly linked triangle list by ClaveTriangulo, done by
        /// relinking nodes in place. Each node is inserted before the first earlier node with a
        /// larger key. Every node scans from the head, so the time is quadratic in the list length.
        /// An empty list returns false.
        /// </summary>
        internal static unsafe bool OrdenarTriangulos(CMDT* a, _TRIANGULOS** lista, void* progreso)
        {
            _TRIANGULOS* actual;
            _TRIANGULOS* siguiente;
            _TRIANGULOS* posicion;
            _TRIANGULOS* anterior;
            if (*lista == null)
            {
                return false;
            }
            actual = (*lista)->next;
            while (actual != null)
            {
                siguiente = actual->next;
                posicion = *lista;
                // Using <= means equal keys stay in their original order, and the scan stops at
                // actual itself when no earlier node is larger.
                while (posicion != actual && ClaveTriangulo(posicion) <= ClaveTriangulo(actual))
                {
                    posicion = posicion->next;
                }
                if (posicion != actual)
                {
                    // The predecessor link is the 32-bit field at byte offset 32 of each node.
                    // actual cannot be the head here, because posicion stopped at an earlier node,
                    // so this predecessor is non-null.
                    anterior = (_TRIANGULOS*)*(int*)((IntPtr)actual + 32);
                    anterior->next = siguiente;
                    if (siguiente != null)
                    {
                        *(int*)((IntPtr)siguiente + 32) = (int)anterior;
                    }
                    // actual is spliced in between posicion and posicion's former predecessor, and
                    // both back links are updated.
                    anterior = (_TRIANGULOS*)*(int*)((IntPtr)posicion + 32);
                    actual->next = posicion;
                    *(int*)((IntPtr)actual + 32) = (int)anterior;
                    *(int*)((IntPtr)posicion + 32) = (int)actual;
                    // A null predecessor means posicion was the head, so actual becomes the new
                    // head through *lista.
                    if (anterior == null)
                    {
                        *lista = actual;
                    }
                    else
                    {
                        anterior->next = actual;
                    }
                }
                actual = siguiente;
            }
            return true;
        }

        // the order of OrdenarTriangulos: the two first vertices without their order, then the third
        private static unsafe decimal ClaveTriangulo(_TRIANGULOS* t)
        {
            // Vertex indices are reinterpreted as uint, so negative indices sort after every
            // non-negative one.
            uint b = (uint)t->vertice1;
            uint c = (uint)t->vertice2;
            // Packs into one decimal: low vertex × 2⁶⁴ + high vertex × 2³² + third vertex. The
            // largest value, 2⁹⁶ − 1, is exactly decimal's maximum. For example, (5,3,7) and
            // (3,5,7) both give 3·2⁶⁴ + 5·2³² + 7.
            return (decimal)Math.Min(b, c) * 18446744073709551616m + (decimal)Math.Max(b, c) * 4294967296m + (uint)t->vertice3;
        }

        /// <summary>
        /// Merges duplicate triangles: those with the same three vertices, or with the first two
        /// swapped and the same third. Sorting by ClaveTriangulo makes such duplicates adjacent.
        /// For each pair, the first (b) is kept and the second (e) is removed after its neighbour
        /// links are moved onto b. Returns false only when the list is empty.
        /// </summary>
        internal static unsafe bool BorrarTriangulosRepetidos(CMDT* a)
        {
            _TRIANGULOS* b;
            _TRIANGULOS* c;
            _TRIANGULOS* e;
            _TRIANGULOS* l;
            _TRIANGULOS* n;
            _TRIANGULOS* o;
            bool p;
            // The sort is required: the scan below compares only adjacent nodes.
            if ((!OrdenarTriangulos(a, &a->MDT_Triangles, null)))
            {
                p = false;
            }
            else
            {
                b = a->MDT_Triangles;
                while (b != null && b->next != null)
                {
                    e = b->next;
                    // After a match b does not advance, so a third copy is compared against the
                    // same survivor.
                    if (b->vertice1 == e->vertice1 && b->vertice2 == e->vertice2 && b->vertice3 == e->vertice3 || b->vertice1 == e->vertice2 && b->vertice2 == e->vertice1 && b->vertice3 == e->vertice3)
                    {
                        // If b listed e as a neighbour in a slot, it takes e's neighbour in that
                        // slot, unless that neighbour is b itself, in which case the slot is
                        // cleared.
                        if (b->vecino1 == e)
                        {
                            if (e->vecino1 == b)
                            {
                                o = null;
                            }
                            else
                            {
                                o = e->vecino1;
                            }
                            b->vecino1 = o;
                        }
                        if (b->vecino2 == e)
                        {
                            if (e->vecino2 == b)
                            {
                                n = null;
                            }
                            else
                            {
                                n = e->vecino2;
                            }
                            b->vecino2 = n;
                        }
                        if (b->vecino3 == e)
                        {
                            if (e->vecino3 == b)
                            {
                                l = null;
                            }
                            else
                            {
                                l = e->vecino3;
                            }
                            b->vecino3 = l;
                        }
                        // Full pass over the list for each duplicate. Any other triangle that
                        // names b or e as a neighbour, and is not yet among b's neighbours, is
                        // linked back from b.
                        for (c = a->MDT_Triangles; c != null; c = c->next)
                        {
                            if (c == b || c == e)
                            {
                                continue;
                            }
                            if (c->vecino1 == b || c->vecino1 == e)
                            {
                                if (b->vecino1 != c && b->vecino2 != c && b->vecino3 != c)
                                {
                                    // b's slot is chosen by matching b's vertices against the
                                    // vertex of c that has the same index as c's slot pointing at
                                    // b or e. If no vertex matches, b is left unchanged.
                                    if (b->vertice1 == c->vertice1)
                                    {
                                        b->vecino1 = c;
                                    }
                                    if (b->vertice2 == c->vertice1)
                                    {
                                        b->vecino2 = c;
                                    }
                                    if (b->vertice3 == c->vertice1)
                                    {
                                        b->vecino3 = c;
                                    }
                                    // Links to the removed triangle are redirected to the
                                    // survivor.
                                    if (c->vecino1 == e)
                                    {
                                        c->vecino1 = b;
                                    }
                                }
                            }
                            if (c->vecino2 == b || c->vecino2 == e)
                            {
                                if (b->vecino1 != c && b->vecino2 != c && b->vecino3 != c)
                                {
                                    if (b->vertice1 == c->vertice2)
                                    {
                                        b->vecino1 = c;
                                    }
                                    if (b->vertice2 == c->vertice2)
                                    {
                                        b->vecino2 = c;
                                    }
                                    if (b->vertice3 == c->vertice2)
                                    {
                                        b->vecino3 = c;
                                    }
                                    if (c->vecino2 == e)
                                    {
                                        c->vecino2 = b;
                                    }
                                }
                            }
                            if (c->vecino3 == b || c->vecino3 == e)
                            {
                                if (b->vecino1 != c && b->vecino2 != c && b->vecino3 != c)
                                {
                                    if (b->vertice1 == c->vertice3)
                                    {
                                        b->vecino1 = c;
                                    }
                                    if (b->vertice2 == c->vertice3)
                                    {
                                        b->vecino2 = c;
                                    }
                                    if (b->vertice3 == c->vertice3)
                                    {
                                        b->vecino3 = c;
                                    }
                                    if (c->vecino3 == e)
                                    {
                                        c->vecino3 = b;
                                    }
                                }
                            }
                        }
                        // e is unlinked from MDT_Triangles only after every reference to it has
                        // been moved.
                        BorrarNodo((CMDTVar*)a, &a->MDT_Triangles, e);
                    }
                    else
                    {
                        // The pointer moves on only when no duplicate was removed.
                        b = b->next;
                    }
                }
                p = true;
            }
            return p;
        }

        /// <summary>
        /// Initialises the caller's structure in place and returns the same pointer; nothing is
        /// allocated.
        /// </summary>
        internal static unsafe _MDTCONFIGURACION* ConstruirConfiguracion(_MDTCONFIGURACION* a)
        {
            IniciarConfiguracion(a);
            return a;
        }

        internal static unsafe void IniciarConfiguracion(_MDTCONFIGURACION* a)
        {
            // Only the first character is zeroed, which makes each text buffer an empty string
            // without clearing the rest.
            a->ObraActiva[0] = 0;
            a->Directorio[0] = 0;
            // 31 is the zone that Huso yields for longitudes in [0, 6).
            a->forzadoHuso = 31;
            a->modo_huso = 0;
            a->cota_boundary = 30;
        }

        /// <summary>
        /// Resets the counters CurVal and CurArc and zeroes the bounding box.
        /// </summary>
        internal static unsafe void LimpiarLimites(CMDTVar* a)
        {
            a->CurVal = 0;
            a->CurArc = 0;
            a->Dato_max_Z = 0;
            a->Dato_max_Y = 0;
            a->Dato_max_X = 0;
            a->Dato_min_Z = 0;
            a->Dato_min_Y = 0;
            a->Dato_min_X = 0;
        }

        /// <summary>
        /// Frees all seven lists of the model, zeroes CurArc and the bounding box, and restores the
        /// default configuration.
        /// </summary>
        internal static unsafe void BorrarMDT(CMDTVar* a)
        {
            BorrarLista(a, &a->MDT_Lines);
            BorrarLista(a, &a->MDT_Triangles);
            // The points list gets the true flag, so points marked rotura are freed too. Freeing
            // it also reaches LimpiarLimites in BorrarLista, which resets CurVal. The other lists
            // go through the two-argument form.
            BorrarLista(a, &a->MDT_Points, true);
            BorrarLista(a, &a->MDT_HazPoints);
            BorrarLista(a, &a->MDT_Breaklines);
            BorrarLista(a, &a->MDT_Contours);
            BorrarLista(a, &a->MDT_Levels);
            a->CurArc = 0;
            a->Dato_max_Z = 0;
            a->Dato_max_Y = 0;
            a->Dato_max_X = 0;
            a->Dato_min_Z = 0;
            a->Dato_min_Y = 0;
            a->Dato_min_X = 0;
            IniciarConfiguracion(&a->config);
        }

        /// <summary>
        /// Frees a point list whose head pointer is accessed as a 32-bit value. With borrarrotura
        /// false, nodes flagged rotura are first moved, in order, to a separate chain; every other
        /// node is freed; and the head is left pointing at that chain. With true, everything is
        /// freed and the head is set to null.
        /// </summary>
        internal static unsafe bool BorrarLista(CMDTVar* a, _PUNTOS** line, bool borrarrotura)
        {
            _PUNTOS* b;
            _PUNTOS* c;
            _PUNTOS* e;
            _PUNTOS* l;
            _PUNTOS* n = null;
            // Example: A, B(rotura), C, D(rotura) ends with B ↔ D as the list and A and C freed.
            if ((!borrarrotura))
            {
                n = null;
                l = n;
                b = (_PUNTOS*)*(int*)line;
                while (b != null)
                {
                    if (!b->rotura)
                    {
                        b = b->next;
                    }
                    else
                    {
                        // Before detaching b, its neighbours are saved so that the remaining list
                        // can be stitched across the gap.
                        e = b->padre;
                        c = b->next;
                        b->next = null;
                        b->padre = null;
                        if (l != null)
                        {
                            l->next = b;
                            b->padre = l;
                        }
                        else
                        {
                            n = b;
                        }
                        l = b;
                        b = c;
                        // A detached head makes c the new head, with padre cleared, or leaves the
                        // list empty.
                        if (e == null)
                        {
                            if (c == null)
                            {
                                *(int*)line = 0;
                            }
                            else
                            {
                                c->padre = e;
                                *(int*)line = (int)c;
                            }
                        }
                        else
                        {
                            e->next = c;
                            if (c != null)
                            {
                                c->padre = e;
                            }
                        }
                    }
                }
            }
            // This runs after the extraction, so the bounding box and counters are reset only when
            // non-rotura points of MDT_Points are about to be freed.
            if (*(int*)line != 0 && (_PUNTOS*)*(int*)line == a->MDT_Points)
            {
                LimpiarLimites(a);
            }
            b = (_PUNTOS*)*(int*)line;
            while (b != null)
            {
                e = b->next;
                free(b);
                b = e;
            }
            _PUNTOS* o;
            // Only the non-rotura nodes were freed; the rotura chain in n is handed back as the
            // list's new contents.
            if ((borrarrotura))
            {
                o = null;
            }
            else
            {
                o = n;
            }
            *(int*)line = (int)o;
            return true;
        }
    }
