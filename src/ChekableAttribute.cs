/*
 * Attributes that tell the reflection loader how to fill a property from one result row. A Column
 * property takes a value from a single column or from a pattern. A Table property gets a
 * dictionary loaded by a further endpoint call.
 */
using System.Collections.Generic;
using System;

[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
public class ColumnAttribute : Attribute
{
    public readonly string columnName;
    public readonly string howToParse;
    public readonly DatabaseContextEnum context;
    public string Prefix { get; set; }

    public ColumnAttribute(string columnName = null,string howToParse = null)
    {
        this.columnName = columnName;
        this.howToParse = howToParse;
    }

    public ColumnAttribute(string columnName, DatabaseContextEnum context)
    {
        this.columnName = columnName;
        this.context = context;
    }
}

[Flags]
public enum DatabaseContextEnum
{
    Save = 1,
    Nerf = 2,
    SaveArray = 4,
    SaveJsonObject = 8
}

[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
public class TableAttribute : Attribute
{
    public readonly string endpointName;
    public readonly Dictionary<string,string> parameters;


    private string where;
    public string Where { get => where; set { where = value; AddParameters(value); } }

    public TableAttribute(string endpointName, string parameters = "{}")
    {
        this.endpointName = endpointName;
        this.parameters = new Dictionary<string, string>();
        AddParameters(parameters);
    }

    /// <summary>
    /// Single quotes become double quotes before parsing, so "{'a': '[id]'}" reads as JSON. Each
    /// key goes through Dictionary.Add, so a key that is already present, for example one given to
    /// the constructor and again in Where, throws.
    /// </summary>
    private void AddParameters(string parameters)
    {
        var jsonParams =  SimpleJSON.JSONNode.Parse(parameters.Replace("'","\""));
        foreach(var entry in jsonParams as SimpleJSON.JSONObject)
            this.parameters.Add(entry.Key,entry.Value);
    }

}
