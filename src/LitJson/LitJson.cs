/*
 * Declares LitJson's context enum, untyped and generic exporter and importer delegates, a wrapper
 * factory delegate, and a struct holding a member's reflection info, a field flag and its type.
 */
using System;
using System.Reflection;

namespace LitJson
{
    enum Condition
    {
        InArray,
        InObject,
        NotAProperty,
        Property,
        Value
    }

    delegate void ExporterFunc(object obj, JsonWriter writer);
    public delegate void ExporterFunc<T>(T obj, JsonWriter writer);

    delegate object ImporterFunc(object input);
    public delegate TValue ImporterFunc<TJson, TValue>(TJson input);

    struct PropertyMetadata
    {
        public MemberInfo Info;
        public bool       IsField;
        public Type       Type;
    }

    public delegate IJsonWrapper WrapperFactory();
}
