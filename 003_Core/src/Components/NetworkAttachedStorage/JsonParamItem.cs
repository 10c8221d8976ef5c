using System.Collections.Generic;
using Telvonex.Core.Contracts;

namespace Core.Components.NetworkAttachedStorage
{
    /// <summary>
    /// Holds one JSON parameter. Only one of ParamValue and ArrayParamValue is set, and ParamValue
    /// decides how it is written when both could apply.
    /// </summary>
    class JsonParamItem
    {
        /// <summary>
        /// Initialize a new instance of the JSON parameter class that holds one value
        /// </summary>
        /// <param name="name">Name of the json parameter</param>
        /// <param name="paramValue">Param value. Must not be null or empty.</param>
        public JsonParamItem(string name, object paramValue)
        {
            Parameter.RequiresNotNullOrWhiteSpace(name);
            // A null value is rejected here, because WriteParamValues would otherwise write a
            // property name with no value after it.
            Parameter.RequiresNotNull(paramValue);
            this.Name = name;
            this.ParamValue = paramValue;
            this.ArrayParamValue = null;
        }

        /// <summary>
        /// Initialize a new instance of the JSON parameter class that holds a list of values
        /// </summary>
        /// <param name="name">The name of the json array parameter</param>
        /// <param name="arrayParamValue">List of parameters</param>
        /// <remarks>If the enumeration is empty, the corresponding json line is not written. </remarks>
        public JsonParamItem(string name, IEnumerable<object> arrayParamValue)
        {
            Parameter.RequiresNotNullOrWhiteSpace(name);
            Parameter.RequiresNotNull(arrayParamValue);

            this.Name = name;
            this.ParamValue = null;
            this.ArrayParamValue = arrayParamValue;
        }

        /// <summary>
        /// Initialize a new instance of the JSON parameter class that holds an enumeration of JsonItems
        /// </summary>
        /// <param name="arrayParamValue">List of parameters</param>
        /// <remarks>This overload is useful when building json objects instead of values in arrays.
        /// If the enumeration is empty the corresponding json object is not written.</remarks>
        public JsonParamItem(IEnumerable<JsonParamItem> arrayParamValue)
        {
            // Name stays null, so WriteParamValues writes no property name. This form is meant for
            // anonymous objects inside an array.
            Parameter.RequiresNotNull(arrayParamValue);

            this.ParamValue = null;
            this.ArrayParamValue = arrayParamValue;
        }


        public string Name { get; private set; }

        /// <summary>
        /// The value of the parameter.
        /// </summary>
        /// <remarks>
        /// Either ParamValue is set or ArrayParamValue is set not both.
        /// </remarks>
        public object ParamValue { get; private set; }

        /// <summary>
        /// Parameter values of an array.
        /// </summary>
        /// <remarks>
        /// A objectArray value is either an element within this enumeration or a JsonParamItem 
        /// within this enumeration with name and an object within the ArrayParamValue enumeration.
        /// </remarks>
        public IEnumerable<object> ArrayParamValue { get; private set; }
    }
}
