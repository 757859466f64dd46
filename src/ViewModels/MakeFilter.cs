/*
 * Designs a digital low-pass filter of the given order. It places poles evenly on the unit circle
 * in the left half of the s-plane, scales them to a pre-warped cutoff, maps them to the z-plane
 * with z = (2 + s)/(2 − s), and puts every zero at z = −1. The constructor must call the steps in
 * order because each fills the arrays the next one reads. expandpoly multiplies out the factors,
 * records the gains at DC, at the cutoff and at z = −1, and stores coefficients normalised by the
 * denominator's leading term.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;

namespace IndoorPositioningSystem.ViewModels
{
    internal class MakeFilter
    {
        private const int MAXORDER = 10;
        private const int MAXPOLES = 20;
        private int order;
        private int numpoles;
        private double raw_alpha1, raw_alpha2;
        private double warped_alpha1, warped_alpha2;
        private uint polemask;
        private System.Numerics.Complex dc_gain, fc_gain, hf_gain;
        private System.Numerics.Complex[] spoles = new System.Numerics.Complex[MAXPOLES];
        private System.Numerics.Complex[] zpoles = new System.Numerics.Complex[MAXPOLES];
        private System.Numerics.Complex[] zzeros = new System.Numerics.Complex[MAXPOLES];
        private double[] xcoeffs = new double[MAXPOLES + 1];
        private double[] ycoeffs = new double[MAXPOLES + 1];
        System.Numerics.Complex cmone = new System.Numerics.Complex(-1.0, 0);
        System.Numerics.Complex czero = new System.Numerics.Complex(0, 0);
        System.Numerics.Complex cone = new System.Numerics.Complex(1.0, 0);
        System.Numerics.Complex ctwo = new System.Numerics.Complex(2.0, 0);
        System.Numerics.Complex chalf = new System.Numerics.Complex(0.5, 0);

        /// <summary>
        /// freq and sampleFreq must share units; e.g. 5 at 100 gives raw_alpha1 = 0.05. polemask
        /// set to all ones keeps every candidate pole.
        /// </summary>
        internal MakeFilter(int ord, float freq, float sampleFreq)
        {
            order = ord;
            raw_alpha1 = freq / sampleFreq;
            polemask = uint.MaxValue;
            raw_alpha2 = raw_alpha1;
            compute_s();
            normalize();
            compute_z();
            expandpoly();
        }
        /// <summary>
        /// Real part of the response at z = 1.
        /// </summary>
        internal double getGain()
        {
            return this.dc_gain.Real;
        }
        /// <summary>
        /// These return the internal arrays themselves, so changes by the caller alter this
        /// filter's coefficients; entries above numpoles stay 0.
        /// </summary>
        internal double[] getXCoeff()
        {
            return xcoeffs;
        }
        internal double[] getYCoeff()
        {
            return ycoeffs;
        }
        private void compute_s()
        {
            numpoles = 0;
            for (int i = 0; i < 2 * order; i++)
            {
                // Even orders shift the angles by half a step; e.g. order 2 gives π/4, 3π/4, 5π/4,
                // 7π/4, and choosepole keeps the two with negative real part.
                System.Numerics.Complex rpart = new System.Numerics.Complex(0, ((((order & 1) == 1) ? i * Math.PI / order : (i + .5) * Math.PI / order)));
                choosepole(System.Numerics.Complex.Exp(rpart));
            }
        }
        private void choosepole(System.Numerics.Complex z)
        {
            // Only left-half-plane candidates reach the mask, and each consumes one bit, so a
            // cleared bit drops that pole.
            if (z.Real < 0.0)
            {
                if ((polemask & 1) == 1)
                    spoles[numpoles++] = z;
                polemask >>= 1;
            }
        }
        private void normalize()
        {
            // The tangent pre-warps the cutoff so that after the bilinear mapping the cutoff lands
            // at raw_alpha1.
            warped_alpha1 = Math.Tan(Math.PI * raw_alpha1) / Math.PI;
            warped_alpha2 = Math.Tan(Math.PI * raw_alpha2) / Math.PI;
            System.Numerics.Complex w1 = new System.Numerics.Complex(2 * Math.PI * warped_alpha1, 0);
            for (int i = 0; i < numpoles; ++i)
                spoles[i] = System.Numerics.Complex.Multiply(spoles[i], w1);
        }
        private void compute_z()
        {
            for (int i = 0; i < numpoles; ++i)
            {
                System.Numerics.Complex num = System.Numerics.Complex.Add(ctwo, spoles[i]);
                System.Numerics.Complex den = System.Numerics.Complex.Subtract(ctwo, spoles[i]);
                zpoles[i] = (System.Numerics.Complex.Divide(num, den));
                zzeros[i] = cmone;
            }
        }
        private void expandpoly()
        {
            System.Numerics.Complex[] topcoeffs = new System.Numerics.Complex[MAXPOLES + 1],
                botcoeffs = new System.Numerics.Complex[MAXPOLES + 1];
            expand(ref zzeros, ref topcoeffs);
            expand(ref zpoles, ref botcoeffs);

            dc_gain = evaluate(topcoeffs, botcoeffs, numpoles, cone);
            fc_gain = evaluate(topcoeffs, botcoeffs, numpoles, System.Numerics.Complex.Exp(new System.Numerics.Complex(0, Math.PI * (raw_alpha1 + raw_alpha2))));
            hf_gain = evaluate(topcoeffs, botcoeffs, numpoles, cmone);
            for (int i = 0; i <= numpoles; ++i)
            {
                // Dividing by botcoeffs[numpoles] makes the denominator's leading coefficient 1;
                // the y terms are negated, so ycoeffs[numpoles] is always −1.
                xcoeffs[i] = topcoeffs[i].Real / botcoeffs[numpoles].Real;
                ycoeffs[i] = -(botcoeffs[i].Real / botcoeffs[numpoles].Real);
            }
        }
        private void expand(ref System.Numerics.Complex[] pz, ref System.Numerics.Complex[] coeffs)
        {
            coeffs[0] = cone;
            int i = 0;
            for (; i < numpoles; ++i)
                coeffs[i + 1] = czero;
            for (i = 0; i < numpoles; ++i)
                multin(pz[i], coeffs);
            for (i = 0; i <= numpoles; ++i)
            {
                if (Math.Abs(coeffs[i].Imaginary) > 1e-10)
                {
                    // An imaginary residue means the poles did not come in conjugate pairs; the
                    // warning goes out through the messenger and the real parts are still used.
                    Messenger.Default.Send(new ShowWarningParam(string.Format("mkfilter: coeff of z ^ {0} is not real; poles are not complex conjugates", i)));
                }
            }
        }
        private void multin(System.Numerics.Complex w, System.Numerics.Complex[] coeffs)
        {
            // Multiplies the polynomial in place by (z − w), walking from the top so each
            // coeffs[i−1] is read before it is overwritten.
            System.Numerics.Complex neww = System.Numerics.Complex.Negate(w);
            for (int i = numpoles; i >= 1; --i)
                coeffs[i] = System.Numerics.Complex.Add(System.Numerics.Complex.Multiply(neww, coeffs[i]), coeffs[i - 1]);
            coeffs[0] = System.Numerics.Complex.Multiply(neww, coeffs[0]);
        }
        private System.Numerics.Complex evaluate(System.Numerics.Complex[] topco, System.Numerics.Complex[] botco, int np, System.Numerics.Complex z)
        {
            return System.Numerics.Complex.Divide(eval(topco, np, z), eval(botco, np, z));
        }
        private System.Numerics.Complex eval(System.Numerics.Complex[] coeffs, int np, System.Numerics.Complex z)
        {
            System.Numerics.Complex sum = czero;
            // Horner evaluation from the highest power down.
            for (int i = np; i >= 0; --i)
                sum = System.Numerics.Complex.Add(System.Numerics.Complex.Multiply(sum, z), coeffs[i]);
            return sum;
        }
    }
}
