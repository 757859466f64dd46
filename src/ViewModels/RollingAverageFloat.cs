/*
 * Averages the last `length` values using a circular buffer and a running total. Until the buffer
 * fills, it divides by the number of values seen so far.
 */
using System;

namespace IndoorPositioningSystem.ViewModels
{
    class RollingAverageFloat
    {
        float[] dataHistory;
        double total;
        uint historyLen;
        uint nextPoint;
        uint totalPoints;

        internal float average { get; private set; }

        internal RollingAverageFloat(uint length)
        {
            dataHistory = new float[length];
            historyLen = length;
            total = 0.0f;
            nextPoint = 0;
            totalPoints = 0;

            for (UInt32 idx = 0; idx < historyLen; idx++) dataHistory[idx] = 0.0f;
        }

        internal float addPoint(float dataPoint)
        {
            total -= dataHistory[nextPoint];
            dataHistory[nextPoint] = dataPoint;
            total += dataHistory[nextPoint];
            nextPoint++;
            if (nextPoint == historyLen) nextPoint = 0;
            totalPoints++;
            // Example with length 3: adding 2 and 4 gives 3, and adding 6 gives 4. Adding 8 then
            // replaces the 2, giving 18 / 3 = 6.
            average = (totalPoints < historyLen) ? (float)(total / totalPoints) : (float)(total / historyLen);
            return average;
        }
    }
}
