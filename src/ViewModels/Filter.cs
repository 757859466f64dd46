namespace IndoorPositioningSystem.ViewModels
{
    /// <summary>
    /// Low-pass filter running the coefficients that MakeFilter designs. The first point fills the
    /// history, so the output starts at the first input.
    /// </summary>
    internal class Filter
    {
        private readonly int order;
        private readonly double gain;
        private readonly double[] xCoeffs;
        private readonly double[] yCoeffs;
        private readonly double[] xHistory;
        private readonly double[] yHistory;
        private bool isFilled;

        internal double value { get; private set; }

        internal Filter(int order, float cutOff, int sampleRate)
        {
            MakeFilter design = new MakeFilter(order, cutOff, sampleRate);
            this.order = order;
            gain = design.getGain();
            xCoeffs = design.getXCoeff();
            yCoeffs = design.getYCoeff();
            xHistory = new double[order + 1];
            yHistory = new double[order + 1];
        }

        internal double addPoint(double dataPoint)
        {
            if (!isFilled)
            {
                for (int i = 0; i <= order; i++)
                {
                    xHistory[i] = dataPoint / gain;
                    yHistory[i] = dataPoint;
                }
                isFilled = true;
            }

            // Newest values at the end: y[n] = sum of x coefficients times the inputs plus the y
            // coefficients times the past outputs.
            for (int i = 0; i < order; i++)
            {
                xHistory[i] = xHistory[i + 1];
                yHistory[i] = yHistory[i + 1];
            }
            xHistory[order] = dataPoint / gain;

            double output = 0;
            for (int i = 0; i <= order; i++)
                output += xCoeffs[i] * xHistory[i];
            for (int i = 0; i < order; i++)
                output += yCoeffs[i] * yHistory[i];

            yHistory[order] = output;
            value = output;
            return output;
        }
    }
}
