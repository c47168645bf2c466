using System.Collections.Generic;
using System;

[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
public class ColumnAttribute : Attribute
{
    public readonly string columnName;
    public readonly string howToParse;

    public ColumnAttribute(string columnName = null,string howToParse = null)
    {
        this.columnName = columnName;
        this.howToParse = howToParse;
    }
}

[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
public class TableAttribute : Attribute
{
    public readonly string endpointName;
    public readonly Dictionary<string,string> parameters;


    public TableAttribute(string endpointName, string parameters = "{}")
    {
        this.endpointName = endpointName;
        this.parameters = new Dictionary<string, string>();
        var jsonParams =  SimpleJSON.JSONNode.Parse(parameters.Replace("'","\""));
        foreach(var entry in jsonParams as SimpleJSON.JSONObject)
            this.parameters.Add(entry.Key,entry.Value);
    }

}
