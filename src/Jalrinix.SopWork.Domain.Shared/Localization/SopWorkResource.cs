/*
 * Empty class with no members, used only as a type.
 */
namespace Jalrinix.SopWork.Localization;

public class SopWorkResource
{
}
