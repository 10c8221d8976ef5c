using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Telvonex.Core.Contracts;
using Newtonsoft.Json;

namespace Core.Components.NetworkAttachedStorage
{
    class JsonUtilities
    {
        /// <summary>
        /// Convert a NewNasUser object to a JsonParamItem enumeration.
        /// </summary>
        /// <param name="user">The user object to be converted for use when adding or modifying a user</param>
        /// <returns>An enumeration to be used with <exref="BuildJsonMethodPostData">BuildJsonMethodPostData</exref> method of this class</returns>
        /// <remarks>
        /// The differences between adding and modifying a user are:<br/>
        /// 1. At adding a user, the target_username param need to be changed to username.<br/>
        /// 2. At adding a user, the password will never be zero.<br/>
        /// This function checks NewNasUser for non-default values and adds the json parameter enumeration 
        /// if the parameter is well-defined in NewNasUser.
        /// See interface specification doc for details.
        /// </remarks>
        public static IEnumerable<JsonParamItem> CreateUserModifyParams(NewNasUser user)
        {
            // These checks require user to be non-null; a null user fails on the property access
            // before any contract check runs.
            Parameter.RequiresNotNullOrWhiteSpace(user.UserName);
            Parameter.Requires(user.QuotaSizeMB >= 0);

            // The modify call names the user as target_username, while the add call uses username.
            var paramList = new List<JsonParamItem>() { new JsonParamItem("target_username", user.UserName) };

            // Optional fields are sent only when set, so a modify leaves unspecified fields
            // unchanged on the NAS.
            if (!string.IsNullOrEmpty(user.Password))
            {
                paramList.Add(new JsonParamItem("password", user.Password));
            }
            if (NewNasUser.Description != null)
            {
                paramList.Add(new JsonParamItem("description", NewNasUser.Description));
            }
            if (user.ShareNamesWithReadWriteAccess != null)
            {
                paramList.Add(new JsonParamItem("share_names_with_read_access", user.ShareNamesWithReadWriteAccess));
            }
            if (user.ShareNamesWithReadWriteAccess != null)
            {
                paramList.Add(new JsonParamItem("share_names_with_write_access", user.ShareNamesWithReadWriteAccess));
            }
            if (user.QuotaSizeMB >= 0)
            {
                paramList.Add(new JsonParamItem("quota_size", Convert.MbToGb(user.QuotaSizeMB)));
            }

            return paramList;
        }


        /// <summary>
        /// Convert a NewNasUser object to a JsonParamItem enumeration.
        /// </summary>
        /// <param name="user">The user object to be converted for use when adding a user</param>
        /// <returns>An enumeration to be used with <exref="BuildJsonMethodPostData">BuildJsonMethodPostData</exref> method of this class</returns>
        public static IEnumerable<JsonParamItem> CreateUserAddParams(NewNasUser user)
        {
            Parameter.RequiresNotNullOrWhiteSpace(user.UserName);
            Parameter.Requires(user.QuotaSizeMB >= 0);

            // Adding always sends every field, whether or not it is set. Because JsonParamItem
            // rejects null values, a null password, description or share list throws here.
            var paramList = new List<JsonParamItem>()
                         {
                             new JsonParamItem("username", user.UserName),
                             new JsonParamItem("password", user.Password),
                             new JsonParamItem("description", NewNasUser.Description),
                             new JsonParamItem("share_names_with_read_access", user.ShareNamesWithReadWriteAccess),
                             new JsonParamItem("share_names_with_write_access", user.ShareNamesWithReadWriteAccess),
                             new JsonParamItem("quota_size", Convert.MbToGb(user.QuotaSizeMB))
                         };

            return paramList;
        }



        /// <summary>
        /// Build a JSON string by the given parameters.<br/>
        /// Overloaded method when no other method parameters exist.
        /// </summary>
        /// <param name="adminCredential">A credential with administrative privileges to authenticate with the JSON api</param>
        /// <param name="method">JSON RPC method to be performed</param>
        /// <returns>A string wich contain the JSON data according to the method given</returns>
        public static string BuildJsonMethodPostData(NasCredential adminCredential, string method)
        {
            // Produces a request whose params object holds only the admin credentials.
            return BuildJsonMethodPostData(adminCredential, method, new List<JsonParamItem>());
        }

        /// <summary>
        /// Build a JSON string by the given parameters.
        /// </summary>
        /// <param name="adminCredential">A credential with administrative privileges to authenticate with the JSON api</param>
        /// <param name="methodName">JSON RPC method to be performed</param>
        /// <param name="parameters">Method parameters in specific order for the JSON RPC method</param>
        /// <returns>A string wich contain the JSON data according to the method given</returns>
        public static string BuildJsonMethodPostData(NasCredential adminCredential, string methodName, IEnumerable<JsonParamItem> parameters)
        {
            var sb = new System.Text.StringBuilder();

            // An empty admin username fails here, before any JSON is built. A null username would
            // throw NullReferenceException instead.
            if (adminCredential.UserName.Length == 0)
            {
                throw new NasAuthenticationException("Admin username not set.", null);
            }

            try
            {
                // The invariant culture keeps the formatting of numbers independent of the machine
                // locale.
                using (var stringWriter = new StringWriter(sb, CultureInfo.InvariantCulture))
                {
                    using (JsonWriter writer = new JsonTextWriter(stringWriter))
                    {
                        StartJsonBuffaloCommand(adminCredential, methodName, writer);

                        foreach (var parameter in parameters)
                        {
                            WriteParamValues(parameter, writer);
                        }

                        EndJsonBuffaloCommand(writer);
                    }
                }

            }
            catch (JsonWriterException e)
            {
                throw new NasProtocolException("Error building Json response", e);
            }
            return sb.ToString();
        }




        /// <summary>
        /// Convenience/debug method to begin creating a JSON data request<br/>
        /// This creates the JSON "boilerplate" data that is the starting point of
        /// a Buffalo JSON API request.<br/>
        /// </summary>
        /// <param name="adminCredential">A credential with administrative privileges to authenticate with the JSON api</param>
        /// <param name="methodName">Method call to perform with the JSON api</param>
        /// <param name="writer">Writer object used to add additional params and values.<br/>
        /// The writer is assumed to have been initialized with a new and empty StringBuilder object
        /// with "using" statements.</param>
        private static void StartJsonBuffaloCommand(NasCredential adminCredential, string methodName, JsonWriter writer)
        {
            
            // The output is a single line:
            // {"jsonrpc":"2.0","id":"1","method":M,"params":{"admin_username":U,"admin_password":P,
            // ...caller params}}.
            writer.Formatting = Formatting.None;
            writer.WriteStartObject();

            writer.WritePropertyName(BuffaloApiConstants.BuffaloJsonRpc);
            writer.WriteValue(BuffaloApiConstants.BuffaloJsonVersion);

            writer.WritePropertyName(BuffaloApiConstants.BuffaloJsonId);
            writer.WriteValue(BuffaloApiConstants.BuffaloJsonIdValue);

            writer.WritePropertyName(BuffaloApiConstants.BuffaloMethod);
            writer.WriteValue(methodName);
            // The params object is left open so that the caller's parameters are written inside
            // it, after the credentials.
            writer.WritePropertyName(BuffaloApiConstants.BuffaloParams);
            writer.WriteStartObject();

            writer.WritePropertyName(BuffaloApiConstants.BuffaloAdminUsername);
            writer.WriteValue(adminCredential.UserName);

            writer.WritePropertyName(BuffaloApiConstants.BuffaloAdminPassword);
            // A null password is written as JSON null.
            writer.WriteValue(adminCredential.Password);
        }


        /// <summary>
        /// End the creation of JSON data.
        /// 
        /// The additional data in <see cref="writer"/> is accessible
        /// with the <see cref="System.IO.StringWriter.ToString"/> method.
        /// </summary>
        /// <param name="writer">A Json writer for the JSON data</param>
        private static void EndJsonBuffaloCommand(JsonWriter writer)
        {
            // The first call closes "params" and the second closes the root object, matching the
            // two WriteStartObject calls in StartJsonBuffaloCommand.
            writer.WriteEndObject();
            writer.WriteEndObject();
        }


        /// <summary>
        /// Write parameter values to the JSON data request object.<br/>
        /// This is a convenience method for adding items to a JSON object or array objects
        /// to a JSO objectn request object.
        /// </summary>
        /// <example>
        /// Using the method to add a JSON array with two values to a JSON request:
        /// <code>
        /// //...
        /// // string[] methodParams is predefined
        /// using (JsonWriter writer = new JsonTextWriter(new StringWriter(sb, NumberFormatInfo.InvariantInfo)))
        /// {
        /// StartJsonBuffaloCommand(methodName,writer);
        /// WriteParamValues(new {("array_param_name", ["first_array_value", "second_array_value"]),writer);
        /// EndJsonBuffaloCommand(writer);
        /// }
        /// // ...
        /// </code>
        /// </example>
        /// <param name="parameter">The Json parameter that will be added. This param can
        /// be a JSON parameter object or a string to be used as a plain value in a JSON operation.</param>
        /// <param name="writer"></param>
        private static void WriteParamValues(object parameter, JsonWriter writer)
        {
            // Array elements that are not JsonParamItem are written as plain values.
            var jsonItem = parameter as JsonParamItem;
            if (jsonItem == null)
            {
                // Any element that is not a string is written as JSON null.
                writer.WriteValue(parameter as string);
            }
            else
            {
                // Items without a name are written bare, which is valid only inside an array.
                if (jsonItem.Name != null)
                {
                    writer.WritePropertyName(jsonItem.Name);
                }
                // ParamValue wins over ArrayParamValue when choosing what to write.
                if (jsonItem.ParamValue != null)
                {
                    writer.WriteValue(jsonItem.ParamValue);
                }
                else if (jsonItem.ArrayParamValue != null)
                {
                    // Whether this opens an object or an array depends only on the first element;
                    // see IsObjectArrayObject.
                    StartArray(jsonItem, writer);

                    foreach (var value in jsonItem.ArrayParamValue)
                    {
                        WriteParamValues(value, writer);
                    }

                    EndArray(jsonItem, writer);
                }
            }
        }


        /// <summary>
        /// Starts a JSON array or Jso object.
        /// </summary>
        /// <remarks>
        /// Use this method in compination with the <see cref="EndArray"/>method<br/>
        /// The "usage" of the JsonParamItem for determine if the JsonParamItem
        /// object is a Json object rather than a Json array.
        /// </remarks>
        /// <param name="arrayObject">Contains info if writing a Json object or array.</param>
        /// <param name="writer">A JSON writer object</param>
        private static void StartArray(JsonParamItem arrayObject, JsonWriter writer)
        {
            // StartArray and EndArray must make the same choice for the same item, or the writer
            // throws JsonWriterException. That exception becomes a NasProtocolException in
            // BuildJsonMethodPostData.
            if (IsObjectArrayObject(arrayObject))
            {
                writer.WriteStartObject();
            }
            else
            {
                writer.WriteStartArray();
            }
        }

        /// <summary>
        /// Ends a JSON array or a JSON Object.
        /// </summary>
        /// <remarks>
        /// If a method call uses more than one jso, the method is called reqursively.
        /// For all elements in the call the parameter is checked for a Json item.
        /// If the parameter is not a JsonItem, it is treated as a value and written.
        /// For Json items the parameter is checked for Json object and treated as such.
        /// If the item is not a valid Json object it is treated as an array.
        /// </remarks>
        /// <param name="arrayObject"></param>
        /// <param name="writer"></param>
        private static void EndArray(JsonParamItem arrayObject, JsonWriter writer)
        {
            if (IsObjectArrayObject(arrayObject))
            {
                writer.WriteEndObject();
            }
            else
            {
                writer.WriteEndArray();
            }
        }

        /// <summary>
        /// Check if a JSON parameter is a JSON object.
        /// </summary>
        /// <param name="arrayObject">Json parameter to check</param>
        /// <returns>True if the JsonParamItem is a valid Json object.</returns>
        private static bool IsObjectArrayObject(JsonParamItem arrayObject)
        {
            // Only the first element is inspected. A named JsonParamItem first means object;
            // anything else, including an empty enumeration, means array.
            if (arrayObject.ArrayParamValue == null) return false;

            foreach (var value in arrayObject.ArrayParamValue)
            {
                var paramItem = value as JsonParamItem;
                // Returns on the first iteration, so later elements never affect the result.
                return (paramItem != null && !String.IsNullOrEmpty(paramItem.Name));
            }
            return false;
        }

    }
}
