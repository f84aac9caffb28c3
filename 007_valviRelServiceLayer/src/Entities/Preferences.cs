namespace valviRel.ServiceLayer.Entities
{
    /// <summary>The size of the workflow window, kept between runs.</summary>
    public class WorkflowPreferences
    {
        public WorkflowPreferences(double height, double width)
        {
            Height = height;
            Width = width;
        }

        public double Height { get; }
        public double Width { get; }
    }

    /// <summary>Where the toolbar window was, kept between runs.</summary>
    public class UserPreferences
    {
        public UserPreferences(double windowTop, double windowLeft)
        {
            WindowTop = windowTop;
            WindowLeft = windowLeft;
        }

        public double WindowTop { get; }
        public double WindowLeft { get; }
    }

    /// <summary>The events browser's filters and shown levels, kept between runs.</summary>
    public class EventsBrowserPreferences
    {
        public EventsBrowserPreferences(string includeFilters, string excludeFilters, string[] includedLevels)
        {
            IncludeFilters = includeFilters;
            ExcludeFilters = excludeFilters;
            IncludedLevels = includedLevels;
        }

        public string IncludeFilters { get; }
        public string ExcludeFilters { get; }
        public string[] IncludedLevels { get; }
    }
}
