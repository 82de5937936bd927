/*
 * Which side or label of a content inventory item a photo shows.
 */
namespace Lightning.MAUI.Core.Shared.Enums;

public enum ContentInventoryPhotoType
{
	Front = 0,
	Back = 1,
	ManufacturerNumber = 2
}
