/*
 * Pairs a category name with a list of text entries for that category; the name is fixed at
 * construction and entries are added through the exposed list.
 */
namespace Services.Components.ConfigurationSheet
{
    using System.Collections.Generic;
    using Telvonex.Core.Contracts;

    public class ConfigurationGroupData
    {
        private readonly string category;
        private readonly IList<string> categoryData;
            
        public ConfigurationGroupData(string category)
        {
            // The category must not be null; the entry list always starts empty and the getter
            // hands out that same list.
            Parameter.RequiresNotNull(category);

            this.category = category;
            this.categoryData = new List<string>();
        }

        public string Category {
            get { return category; }
        }

        public IList<string> CategoryData {
            get { return categoryData; }
        }
    }
}
