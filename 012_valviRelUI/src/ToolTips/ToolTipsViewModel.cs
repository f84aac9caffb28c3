using System;
using System.Windows.Input;
using valviRel.Desktop.Shared.ViewModels;
using valviRel.ServiceLayer.Interfaces;
using valviRel.UI.Shared;
using ToolTip = valviRel.ServiceLayer.Entities.ToolTip;
using TooltipImage = valviRel.ServiceLayer.Entities.TooltipImage;

namespace valviRel.UI.ToolTips
{
    /// <summary>
    /// One tooltip: title, text, an optional link (an address, else a web app route) and its
    /// image, with a close command.
    /// </summary>
    public class ToolTipsViewModel : ViewModelBase, IToolTipsViewModel
    {
        public ToolTipsViewModel(
            ToolTip toolTip,
            IUriOpenerService uriOpenerService,
            IChainWebAppService chainWebAppService,
            Action fnClose)
        {
            Title = toolTip.Title;
            Content = toolTip.Content;
            var link = toolTip.Link;
            Link = new ButtonViewModel(
                new RelayCommand(() =>
                {
                    if (!string.IsNullOrEmpty(link.Url))
                        uriOpenerService.Open(link.Url);
                    else
                        chainWebAppService.Open(link.ValviRelDotComRoute);
                }),
                link?.HasLink == true,
                link?.Text);
            Image = toolTip.Image == TooltipImage.None ? null : $"../Resources/ToolTips/{toolTip.Image}.png";
            CloseAction = new RelayCommand(fnClose);
        }

        public string Title { get; }
        public string Content { get; }
        public ButtonViewModel Link { get; }
        public string Image { get; }
        public ICommand CloseAction { get; }
    }
}
