/*
 * Signed-byte coverage state per cell: no data, not covered, covered.
 */
namespace LandFragTools
{
    public enum CoverageValue : sbyte { NoData = -1, NotCovered = 0, Covered = 1 };
}
