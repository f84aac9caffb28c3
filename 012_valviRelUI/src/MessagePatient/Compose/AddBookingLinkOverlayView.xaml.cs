/*
 * Holds the bindable state for the booking-link overlay. It exposes the same cross icon in two
 * colours, night grey for the normal close button and blue for the hovered one. It also exposes
 * two commands that run the view-demo and try-self-book actions given by whoever creates it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Valvirel.Library.Extensions.Analytics;
using valviRel.ServiceLayer;

namespace valviRel.UI.MessagePatient.Compose
{
    public class AddBookingLinkOverlayViewModel
    {
        public ImageSource CloseIcon { get; } =
            SvgIconsHelper.GetIcon("Line.Cross", BrushesHelper.GreyScale.Night);

        public ImageSource CloseIconHover { get; } =
            SvgIconsHelper.GetIcon("Line.Cross", BrushesHelper.Blue.Intensity100);
        public RelayCommand ViewDemo { get; }
        public RelayCommand TrySelfBook { get; }

        public AddBookingLinkOverlayViewModel(Action fnOnViewDemo, Action fnOnTrySelfBook)
        {
            ViewDemo = new RelayCommand(fnOnViewDemo);
            TrySelfBook = new RelayCommand(fnOnTrySelfBook);
        }
    }
}
