/*
 * Takes a scroll fraction and an Action<double> to call after drawing.
 */
using System;

namespace valviRel.UI.Shared
{
    public interface IPaginatingViewModel
    {
        void RegisterScroll(double fractionToBottom, Action<double> postDraw);
    }
}
