/*
 * Converts tooltip DTOs from the API into ToolTip entities. Invalid ones are dropped with a
 * warning, and valid ones get a default image and a title worded for the principal system.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using Serilog;
using ToolTip = valviRel.ServiceLayer.Entities.ToolTip;
using ToolTipDto = Valvirel.Desktop.PublicDto.ToolTip;

namespace valviRel.ServiceLayer.Services.ToolTips
{
	public static class TooltipsMapper
	{
		public static ImmutableArray<ToolTip> Map(string principalSystem, ImmutableArray<ToolTipDto> dtos)
		{
			return dtos
				.Select(x => _Map(principalSystem, x))
				.FilterNotNullImmutableArray();
		}

		private static ToolTip _Map(string principalSystem, ToolTipDto dto)
		{
			// Invalid DTOs map to null, and FilterNotNullImmutableArray in Map removes them.
			if (!_IsToolTipValid(dto))
			{
				Log.Warning("Invalid Tool Tip");
				return null;
			}

			// A missing image type, or one that does not cast to TooltipImage, falls back to
			// Megaphone.
			var image = (dto.ImageType
					?.TryCastEnumDirect<TooltipImage>())
				.GetValueOrDefault(TooltipImage.Megaphone);

			// An explicit TitleText wins. Otherwise a missing PrincipalSystemTitle counts as
			// Default; for example, a system description S with DidYouKnow gives "While S is
			// opening, did you know…".
			var title = dto.TitleText ?? _GetPrincipalSystemTitle(
					principalSystem,
					dto.PrincipalSystemTitle ?? PrincipalSystemTitle.Default);

			return new ToolTip(
				dto.Content,
				title,
				new HyperLink(dto.Link, dto.ValviRelDotComRoute, dto.LinkText),
				image);
		}

		private static bool _IsToolTipValid(ToolTipDto dto)
		{
			// A link or a site route needs link text, and content must be non-empty. A tooltip
			// with neither a link nor a route is valid without link text.
			return (dto.LinkText != null || (dto.Link == null && dto.ValviRelDotComRoute == null))
				&& !dto.Content.IsNullOrEmpty();
		}

		private static string _GetPrincipalSystemTitle(string principalSystem, PrincipalSystemTitle title)
		{
			switch (title)
			{
				case PrincipalSystemTitle.Default:
					return $"While {principalSystem} is opening…";
				case PrincipalSystemTitle.DidYouKnow:
					return $"While {principalSystem} is opening, did you know…";
				case PrincipalSystemTitle.News:
					return $"While {principalSystem} is opening, here’s some news…";
				case PrincipalSystemTitle.ToolTip:
					return $"While {principalSystem} is opening, here's a tooltip…";
				default:
					throw new ArgumentOutOfRangeException(nameof(title), title, null);
			}
		}
	}
}
