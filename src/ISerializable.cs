/*
 * Turns objects into JSON text and back by reflection. Serialize writes each public property named
 * in SerializableAttributes, adds the runtime type name under "ObjectType", and zips the text
 * unless told not to. Deserialize reads that tag back to choose the type, then sets each property
 * through JSONNodeToObject. Values are converted by type, with lists and dictionaries handled
 * element by element. A nested ISerializable is stored as its own serialized string, zipped by
 * default, and read back by a recursive Deserialize call whose isZiped flag also defaults to true,
 * so the two defaults must stay matched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Godot;
using SimpleJSON;

public interface ISerializable
{
    /// <summary>
    /// Also used implicitly for nested objects, because ObjectToJSONNode calls Serialize() with no
    /// argument.
    /// </summary>
    private const bool ZIP_BY_DEFAULT = true;

    List<string> SerializableAttributes { get; }

    public string Serialize(bool zip = ZIP_BY_DEFAULT) {
        JSONObject jsonObject = new JSONObject();

        Type type = this.GetType();
        // Each listed name must match a public property of the runtime type. A missing one is
        // printed and then throws FieldAccessException, so nothing is returned.
        foreach (var attributeName in SerializableAttributes) {
            PropertyInfo property = type.GetProperty(attributeName);
            if (property == null) {
                GD.Print("Attribute " + attributeName + " not found in class " + type);
                throw new FieldAccessException("Attribute " + attributeName + " not found in class " + type);
            }
            jsonObject.Add(attributeName, ObjectToJSONNode(property.GetValue(this)));
        }
        // Added after the attributes. Deserialize removes this key before its attribute loop, so
        // it is never checked against SerializableAttributes.
        jsonObject.Add("ObjectType", type.ToString());

        return zip ? UsefulFunctions.Zip(jsonObject.ToString()) : jsonObject.ToString();
    }

    /// <summary>
    /// The order of checks matters. ISerializable is tested before IList and IDictionary, so a
    /// collection that also implements ISerializable is written as a serialized string. A null
    /// value returns null before any type test runs.
    /// </summary>
    private static JSONNode ObjectToJSONNode(object o)
    {
        if (o == null)
        {
            return null;
        }

        // Enums are written by name. Deserialize turns them back into values with Enum.Parse.
        if (o is System.Enum)
            return o.ToString();

        if (o is JSONNode)
            return o as JSONNode;

        if (o is int)
        {
            return ((int)o);
        }

        if (o is float)
        {
            return ((float)o);
        }

        if (o is string)
        {
            return (string)o;
        }

        if (o is bool)
        {
            return (bool)o;
        }

        if (o is ISerializable)
        {
            return (o as ISerializable).Serialize();
        }

        if (o is IList)
        {
            JSONArray jsonArray = new JSONArray();
            foreach (object item in (o as IList))
            {
                jsonArray.Add(ObjectToJSONNode(item));
            }
            return jsonArray;
        }

        if (o is IDictionary)
        {
            JSONObject jsonObject = new JSONObject();
            ICollection keys = (o as IDictionary).Keys;
            foreach (object key in keys)
            {
                // Keys go through the same conversion and are then cast to string. For example, an
                // int key 3 becomes "3", an enum key becomes its name, and JSONNodeToObject
                // converts them back using the dictionary's key type.
                jsonObject.Add((string)ObjectToJSONNode(key), ObjectToJSONNode((o as IDictionary)[key]));
            }
            return jsonObject;
        }

        GD.Print(o);
        GD.Print("Impossible to serialize object of class " + o.GetType());
        // Any type not matched above ends here, for example a double or a long.
        throw new Exception("Impossible to serialize object of class " + o.GetType());

    }

    /// <summary>
    /// When objectToFill is given, its properties are overwritten in place, and properties absent
    /// from the JSON keep their current values. The class used to look up properties still comes
    /// from the JSON's ObjectType.
    /// </summary>
    public static ISerializable Deserialize(string serializedJson, object objectToFill = null, bool isZiped = true)
    {
        JSONObject jsonObject;
        if (isZiped)
            jsonObject = JSONNode.Parse(UsefulFunctions.Unzip(serializedJson)).AsObject;
        else
            jsonObject = JSONNode.Parse(serializedJson).AsObject;

        string typeName = jsonObject.Remove("ObjectType");
        // Type.GetType gets a full name with no assembly qualifier, so it only finds types in the
        // calling assembly or the core library.
        Type type = Type.GetType(typeName);
        // These types are rejected before Activator.CreateInstance runs. That call also needs a
        // public parameterless constructor.
        if (type == null || !typeof(ISerializable).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
        {
            throw new SerializationException("Impossible to deserialize object of class " + typeName);
        }
        ISerializable objectToReturn;
        if (objectToFill == null)
            objectToReturn = (ISerializable)Activator.CreateInstance(type);
        else 
            objectToReturn = (ISerializable)objectToFill;

        foreach (KeyValuePair<string, JSONNode> pair in jsonObject)
        {
            // Every key left in the JSON must be listed by the target. An extra key throws instead
            // of being skipped.
            if (objectToReturn.SerializableAttributes == null || !objectToReturn.SerializableAttributes.Contains(pair.Key))
            {
                throw new SerializationException("Attribute " + pair.Key + " not serializable in class " + type);
            }
            PropertyInfo property = type.GetProperty(pair.Key);
            if (property == null)
            {
                throw new SerializationException("Attribute " + pair.Key + " not found in class " + type);
            }
            if (property.PropertyType.IsEnum) {
                property.SetValue(objectToReturn, Enum.Parse(property.PropertyType, (string)pair.Value));
            } else {
                property.SetValue(objectToReturn, JSONNodeToObject(pair.Value, property.PropertyType));
            }
        }
        return objectToReturn;
    }

    /// <summary>
    /// The target property type picks the conversion, not the shape of the node. Checks run in
    /// order and the first match wins.
    /// </summary>
    public static object JSONNodeToObject(JSONNode node, Type type)
    {
        if (type == null)
            return null;

        if (type == typeof(int))
        {
            return node.AsInt;
        }

        if (type == typeof(float))
        {
            return node.AsFloat;
        }

        if (type == typeof(string))
        {
            return (string)node;
        }

        if (type == typeof(bool))
        {
            return node.AsBool;
        }

        if (type.IsEnum)
        {
            return Enum.Parse(type, (string)node);
        }

        if (typeof(JSONObject).IsAssignableFrom(type))
        {
            return node.AsObject;
        }

        if (typeof(JSONArray).IsAssignableFrom(type))
        {
            return node.AsArray;
        }

        if (typeof(ISerializable).IsAssignableFrom(type))
        {
            // A null string gives null. Otherwise the nested string is unzipped and rebuilt by
            // Deserialize's defaults.
            return (string)node == null ? null : Deserialize((string)node);
        }

        if (typeof(IList).IsAssignableFrom(type))
        {
            // Single() requires exactly one generic argument. A List<T> works, but a plain array
            // has none and throws.
            Type objectType = type.GetGenericArguments().Single();
            IList list = (IList)Activator.CreateInstance(type);

            foreach (KeyValuePair<string, JSONNode> pair in node.AsArray)
            {
                JSONNode innerNode = (JSONNode)pair;
                list.Add(JSONNodeToObject(innerNode, objectType));
            }
            return list;
        }

        if (typeof(IDictionary).IsAssignableFrom(type))
        {
            Type objectType = type.GetGenericArguments()[1];
            Type keyType = type.GetGenericArguments()[0];
            IDictionary dictionary = (IDictionary)Activator.CreateInstance(type);

            foreach (KeyValuePair<string, JSONNode> innerNode in node.AsObject)
            {
                // Enum keys are parsed from their names, and other keys use Convert.ChangeType
                // with the invariant culture. For example, "3" becomes 3 for an int key.
                object key = keyType.IsEnum ? Enum.Parse(keyType, innerNode.Key) : Convert.ChangeType(innerNode.Key, keyType, System.Globalization.CultureInfo.InvariantCulture);
                dictionary.Add(key, JSONNodeToObject(innerNode.Value, objectType));
            }
            return dictionary;
        }


        throw new Exception("Impossible to deserialize object of class " + type);
    }
}
