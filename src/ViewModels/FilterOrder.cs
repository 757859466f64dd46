/*
 * Smoothing filter orders whose numeric values equal the order, with Off as 0, so a cast to int
 * gives 0, 2, 4 or 6. Odd orders have no member, and each member has a localized description.
 */
using IndoorPositioningSystem.Properties;
using Racelogic.Core;
 
namespace IndoorPositioningSystem.ViewModels
{
    public enum FilterOrder
    {
        [LocalizableDescription("SmoothingFilterOrder_Off", typeof(Resources))]
        Off = 0,
        [LocalizableDescription("SmoothingFilterOrder_Second", typeof(Resources))]
        Second = 2,
        [LocalizableDescription("SmoothingFilterOrder_Fourth", typeof(Resources))]
        Fourth = 4,
        [LocalizableDescription("SmoothingFilterOrder_Sixth", typeof(Resources))]
        Sixth = 6,
    }
}
