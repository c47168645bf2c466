/*
 * Connects the game to a remote HTTP API that runs database queries, and turns the JSON answers
 * into objects by reflection. On _Ready the node publishes itself as the static instance and loads
 * its connection settings. ReadSQL posts a raw query and hands back the text, while CallApi posts
 * to a named endpoint and fills IDatabase objects from the returned array. FillObjectFields reads
 * Column and Table attributes, and each Table dictionary starts a nested CallApi.
 * IDatabase.PropertiesLoading records which of those loads are still running, so the outer call
 * waits for the whole tree before its callback.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Net.Http;
using System.Threading.Tasks;

public partial class DataConnector : Node
{
    /// <summary>
    /// Set in _Ready, so it stays null until this node is ready.
    /// </summary>
    public static DataConnector dataConnector;
    public HttpClient client = new HttpClient();
    public string username;
    public string password;
    public string mySQLserver;
    public string dbname;
    public string http;
    public string api;
    public string path;
    public string ip;

    public override void _Ready()
    {
        dataConnector = this;
        // A relative path, resolved against the process working directory; if reading fails, the
        // exception leaves every setting below unset.
        string json = File.ReadAllText("config.txt"); // Chemin d'accès au fichier JSON
        SimpleJSON.JSONNode data = SimpleJSON.JSON.Parse(json);
        username = data["username"];
        password = data["password"];
        mySQLserver = data["mySQLserver"];
        dbname = data["dbname"];
        http = data["http"];
        api = data["api"];
        path = data["path"];
        ip = data["ip"];
    }

    public override void _Process(double delta)
    {
    }

    // With parameters, requestSQL is one statement whose ? take them in order.
    public async Task ReadSQL(string requestSQL, Action<string> callback = null, params object[] parameters)
    {
        await ReadSQLCoroutine(requestSQL, callback, parameters);
    }

    /// <summary>
    /// Posts the query and credentials as form fields to readSQL.php under the configured path. The
    /// callback gets the raw response text only on a success status; a failure just prints the
    /// reason phrase.
    /// </summary>
    async Task ReadSQLCoroutine(string requeteSQL, Action<string> callback = null, object[] parameters = null)
    {
        var formFields = new List<KeyValuePair<string, string>>
        {
                new KeyValuePair<string, string>("requeteSQL", requeteSQL),
                new KeyValuePair<string, string>("servername", mySQLserver),
                new KeyValuePair<string, string>("username", username),
                new KeyValuePair<string, string>("password", password),
                new KeyValuePair<string, string>("dbname", dbname),
        };
        // Parameters go as one JSON array field, so (5, "x") becomes [5,"x"], and the field is
        // left out when there are none.
        if (parameters != null && parameters.Length > 0)
            formFields.Add(new KeyValuePair<string, string>("parameters", System.Text.Json.JsonSerializer.Serialize(parameters)));
        var formContent = new FormUrlEncodedContent(formFields);

        string url = $"{http}://{api}/{path}/readSQL.php";

        var response = await client.PostAsync(url, formContent);
        var result = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
        {
            GD.Print(response.ReasonPhrase);
        }
        else
        {
            GD.Print(requeteSQL + " " + result);
            callback?.Invoke(result);
        }
    }


    public async Task CallApi<T>(string endpoint, Dictionary<string, string> parameters, Action<List<T>> callback = null, T objectToFill = default) where T : IDatabase, new()
    {
        await CallApiCoroutine(endpoint, parameters, callback,objectToFill);
    }

    /// <summary>
    /// Without objectToFill, each array element becomes a new T. With it, only the first element is
    /// copied into that object and the callback gets a one-item list. A failure status prints and
    /// skips the callback.
    /// </summary>
    async Task CallApiCoroutine<T>(string endpoint, Dictionary<string, string> parameters, Action<List<T>> callback, T objectToFill = default) where T : IDatabase, new()
    {
        var formFields = new List<KeyValuePair<string, string>>
        {
                new KeyValuePair<string, string>("servername", mySQLserver),
                new KeyValuePair<string, string>("username", username),
                new KeyValuePair<string, string>("password", password),
                new KeyValuePair<string, string>("dbname", dbname),
        };
        foreach(var parameter in parameters)
        {
            formFields.Add(new KeyValuePair<string, string>(parameter.Key, parameter.Value));
        }

        var formContent = new FormUrlEncodedContent(formFields);

        string url = $"{http}://{api}/unityPHP/{endpoint}.php";

        var response = await client.PostAsync(url, formContent);
        var jsonArray = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
        {
            GD.PrintErr(response.ReasonPhrase);
            GD.PrintErr(endpoint);
        }
        else
        {
            SimpleJSON.JSONArray json;
            try
            {
                // The as cast gives null when the answer is valid JSON but not an array; a parse
                // error is printed with the endpoint and rethrown.
                json = SimpleJSON.JSON.Parse(jsonArray) as SimpleJSON.JSONArray;
            }
            catch
            {
                GD.PrintErr(endpoint);
                GD.PrintErr(jsonArray);
                throw;
            }
            if(objectToFill is null)
            {
                var results = ParseResultsFromApi<T>(json);
                //Wait until the job is finish
                foreach (var result in results)
                {
                    // Polls every 100 ms until each result's nested Table loads have removed their
                    // names, which needs the entry that FillObjectFields created.
                    while (IDatabase.PropertiesLoading[result].Count != 0)
                        await Task.Delay(100);
                }
                callback?.Invoke(results);
            }
            else
            {
                FillObjectFields(objectToFill, json[0].AsObject);
                //Wait until the job is finish
                while (IDatabase.PropertiesLoading[objectToFill].Count != 0)
                    await Task.Delay(100);
                callback?.Invoke(new List<T> { objectToFill });
            }

        }
    }


    /// <summary>
    /// Creates each T through its parameterless constructor. Each element is cast to JSONObject, so
    /// a non-object element throws InvalidCastException. Nested loads may still be running when the
    /// list returns.
    /// </summary>
    public List<T> ParseResultsFromApi<T>(SimpleJSON.JSONArray jsonResults) where T : IDatabase
    {
        var results = new List<T>();
        foreach (SimpleJSON.JSONObject jsonObject in jsonResults)
        {
            var instance = (T)Activator.CreateInstance(typeof(T));
            if(instance is null)
            {
                GD.PrintErr("ERROR");
                GD.PrintErr(typeof(T));
            }
            FillObjectFields(instance, jsonObject);
            results.Add(instance);
        }
        return results;
    }

    /// <summary>
    /// Reads the properties of the compile-time T, and only the attributes declared on each
    /// property itself. The item's loading entry is first reset to an empty list, then gets one
    /// name for each dictionary load started.
    /// </summary>
    public void FillObjectFields<T>(T item, SimpleJSON.JSONObject jsonObject)
    {
        IDatabase.PropertiesLoading[item] = new List<string>();
        var properties = typeof(T).GetProperties();
        foreach (var prop in properties)
        {
            var attributes = prop.GetCustomAttributes(false);
            foreach (var attribute in attributes)
            {
                if (attribute is ColumnAttribute columnAttribute)
                {
                    // A Column with neither a name nor a pattern throws ArgumentException.
                    var columnName = columnAttribute.columnName;
                    var howToParse = columnAttribute.howToParse;
                    // With a Prefix, the column text is appended to it, so the property must be a
                    // string; otherwise JSONNodeToObject converts the node to the property type.
                    if (columnName is not null)
                        prop.SetValue(item, columnAttribute.Prefix is null ? JSONNodeToObject(jsonObject[columnName], prop.PropertyType) : columnAttribute.Prefix + jsonObject[columnName]);
                    else if (howToParse is not null)
                    {
                        // Each [name] becomes that column's value, so "0G[id]" with id 12 gives
                        // "0G12". Names match letters only, so [id2] stays as written.
                        foreach (Match match in Regex.Matches(columnAttribute.howToParse, @"\[([a-zA-Z]+)\]"))
                        {
                            howToParse = howToParse.Replace(match.Value, jsonObject[match.Groups[1].Value]);
                        }

                        prop.SetValue(item, howToParse);

                    }
                    else
                        throw new ArgumentException("Error in attribute definition");

                }
                else if (attribute is TableAttribute tableAttribute)
                {
                    var endpointName = tableAttribute.endpointName;
                    var templateParameters = tableAttribute.parameters;
                    var parameters = new Dictionary<string, string>();
                    foreach (var templateParameter in templateParameters)
                    {
                        var parameter = templateParameter.Value;
                        // Endpoint parameters use the same substitution: {'gameCharacterId':
                        // '[id]'} with id 12 sends gameCharacterId=12, read from the raw column
                        // rather than from the property.
                        foreach (Match match in Regex.Matches(templateParameter.Value, @"\[([a-zA-Z]+)\]"))
                        {
                            parameter = parameter.Replace(match.Value, jsonObject[match.Groups[1].Value]);
                        }
                        parameters[templateParameter.Key] = parameter;
                    }
                    // Only dictionary properties are loaded: the property gets an empty dictionary
                    // at once, and the values arrive later.
                    if (typeof(System.Collections.IDictionary).IsAssignableFrom(prop.PropertyType))
                    {
                        var dictionnary = (System.Collections.IDictionary)Activator.CreateInstance(prop.PropertyType);
                        prop.SetValue(item,dictionnary);
                        Type valueType = prop.PropertyType.GetGenericArguments()[1];
                        MethodInfo generic = typeof(DataConnector).GetMethod("FillDictionaryFromApi");
                        MethodInfo method;
                        try
                        {
                            // MakeGenericMethod throws when the value type breaks
                            // FillDictionaryFromApi's IDatabase and new() constraints; that is
                            // printed and rethrown.
                            method = generic.MakeGenericMethod(new[] { valueType });
                        }
                        catch
                        {
                            GD.PrintErr("FillDictionaryFromApi");
                            GD.PrintErr(valueType);
                            throw;
                        }
                        // Added before the call because FillDictionaryFromApi is async void.
                        // Invoke returns at its first await, and removing this name is the only
                        // sign that the load has ended.
                        IDatabase.PropertiesLoading[item].Add(prop.Name);
                        method.Invoke(this, new object[] { dictionnary, endpointName, parameters, item, prop.Name });
                    }

                }
            }
        }
    }

    /// <summary>
    /// The nested CallApi waits for its own results' loads before this callback, so the parent's
    /// name is removed only once the whole subtree is filled. Items are keyed by Id, and
    /// Dictionary.Add throws on a repeated Id.
    /// </summary>
    public async void FillDictionaryFromApi<T>(IDictionary<string, T> dic, string endpointName, Dictionary<string, string> parameters, object item, string propertyName) where T : IDatabase, new()
    {
        // The property stops loading even when the call fails or throws, so the parent does not
        // wait for ever; a failure is printed (the error answer) or thrown on.
        try
        {
            await CallApi<T>(endpointName, parameters, results =>
            {
                foreach (var result in results)
                {
                    dic.Add(result.Id, result);
                }
            });
        }
        finally
        {
            IDatabase.PropertiesLoading[item].Remove(propertyName);
        }
    }

    /// <summary>
    /// Tests the target type in the order written; a null type gives null, and an unmatched type
    /// throws.
    /// </summary>
    public object JSONNodeToObject(SimpleJSON.JSONNode node, Type type)
    {
        // Bool accepts a JSON boolean or the strings "0" and "1". Other text goes to bool.Parse,
        // which takes "true" or "false" in any case and throws otherwise.
        if (type == null)
            return null;
        else if (type == typeof(int))
            return node.AsInt;
        else if (type == typeof(float))
            return node.AsFloat;
        else if (type == typeof(string))
            return (string)node;
        else if (type == typeof(bool))
            if (node.IsBoolean) return node.AsBool;
            else if (((string)node).Equals("0")) return false;
            else if (((string)node).Equals("1")) return true;
            else return bool.Parse(node);
        else if (typeof(SimpleJSON.JSONObject).IsAssignableFrom(type))
            return node.AsObject;
        else if (typeof(SimpleJSON.JSONArray).IsAssignableFrom(type))
            return node.AsArray;
        else if (typeof(IDatabase).IsAssignableFrom(type))
        {
            // Nested IDatabase values go to ParseOneObject closed over the target type, with the
            // node read as an object.
            MethodInfo generic = typeof(DataConnector).GetMethod("ParseOneObject");
            MethodInfo method = generic.MakeGenericMethod(new[] { type });
            return method.Invoke(this, new object[] { node.AsObject });
        }
        else if (typeof(System.Collections.IList).IsAssignableFrom(type))
        {
            // Single() needs exactly one generic argument, so List<int> works but an array type,
            // an IList with none, throws; each element converts recursively.
            Type elementType = type.GetGenericArguments().Single();
            System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(type);
            foreach (SimpleJSON.JSONNode jsonListElement in node.AsArray)
            {
                list.Add(JSONNodeToObject(jsonListElement, elementType));
            }
            return list;
        }
        else if (typeof(System.Collections.IDictionary).IsAssignableFrom(type))
        {
            // JSON keys become string keys, and values convert to the second generic argument, so
            // {"a":1} into Dictionary<string,int> gives a→1.
            Type elementType = type.GetGenericArguments()[1];
            System.Collections.IDictionary dictionary = (System.Collections.IDictionary)Activator.CreateInstance(type);
            foreach (KeyValuePair<string, SimpleJSON.JSONNode> jsonListElement in node.AsObject)
            {
                dictionary.Add(jsonListElement.Key, JSONNodeToObject(jsonListElement.Value, elementType));
            }
            return dictionary;
        }
        else
            throw new Exception("Impossible to deserialize object of class " + type);

    }

}
