// Stand-in for the `Standard` namespace helpers used by 005 Tables (StaticSizedDataGrid*.cs,
// CustomCellDataGrid.cs): layout-size comparisons that ignore rounding noise, and the NotNull/CanBeNull
// annotations.
namespace Standard
{
    public static class DoubleUtilities
    {
        private const double Epsilon = 1e-6;

        /// <summary>Equal, or apart by no more than rounding noise relative to their size.</summary>
        public static bool AreClose(double value1, double value2) =>
            value1 == value2 || Math.Abs(value1 - value2) <= Epsilon * (Math.Abs(value1) + Math.Abs(value2) + 1);

        public static bool LessThan(double value1, double value2) => value1 < value2 && !AreClose(value1, value2);

        public static bool GreaterThan(double value1, double value2) => value1 > value2 && !AreClose(value1, value2);
    }

    /// <summary>Marks a value that is never null.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class NotNullAttribute : Attribute
    {
    }

    /// <summary>Marks a value that may be null.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class CanBeNullAttribute : Attribute
    {
    }
}
