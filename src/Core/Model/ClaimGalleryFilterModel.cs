/*
 * Immutable gallery filter whose icon and title are derived from the filter type and optional
 * asset category. Value equality compares the type, the title and the category id.
 */
using System;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Extensions;
using Lightning.MAUI.Core.Services.Models.Media;

namespace Lightning.MAUI.Core.Model
{
    public sealed class ClaimGalleryFilterModel
    {
        public ClaimGalleryFilterModel(ClaimGalleryFilterType filter,
            ClaimAssetCategory? area = default, string? iconUrl = default)
        {
            FilterType = filter;
            IconUrl = filter.ToFilterIconName(iconUrl);
            Title = filter.ToFilterTitle(area);
            // Without a category the id is Guid.Empty, so all category-less filters with the same
            // type and title compare equal.
            ClaimAssetCategoryId = (area != null) ? area.Id : Guid.Empty;
        }

        public ClaimGalleryFilterType FilterType { get; }

        public Guid ClaimAssetCategoryId { get; }

        public string IconUrl { get; }

        public string Title { get; }

        public override bool Equals(object? obj)
        {
            if (obj is not ClaimGalleryFilterModel model)
                return false;

            return FilterType == model.FilterType && Title == model.Title && ClaimAssetCategoryId == model.ClaimAssetCategoryId;
        }

        /// <summary>
        /// The category id is left out of the hash. This still agrees with Equals, because equal
        /// models always share the type and the title.
        /// </summary>
        public override int GetHashCode()
        {
            int hashFilterType = FilterType.GetHashCode();
            int hashTitle = Title.GetHashCode();
            return hashFilterType ^ hashTitle;
        }

        public override string ToString()
        {
            return $"ClaimGalleryFilterModel: {FilterType.ToString()}, {Title}.";
        }
    }
}
