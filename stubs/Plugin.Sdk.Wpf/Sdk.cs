// Stand-in for the maker's plug-in SDK: extensions, interfaces, attributes, the plug-in's container, validators.
using System;
using System.Globalization;
using Autofac;
using FluentValidation;
using FluentValidation.Results;
using Newtonsoft.Json;

namespace Plugin.Sdk.Extensions
{
    public static class ObjectExtensions
    {
        public static string ToJson(this object value, Formatting formatting) => JsonConvert.SerializeObject(value, formatting);

        public static T GetObjectFromJson<T>(this string json) => JsonConvert.DeserializeObject<T>(json);

        /// <summary> The number the text holds, 0 when it holds none. </summary>
        public static int ToInt(this string value, IFormatProvider provider)
            => int.TryParse(value, NumberStyles.Integer, provider, out var result) ? result : 0;
    }
}

namespace Plugin.Sdk.Interfaces
{
    /// <summary> The plug-in's general settings. </summary>
    public interface IGeneralConstantsService
    {
        /// <summary> PIN of the user on whose behalf the plug-in calls the front's API. </summary>
        string IikoUserPin { get; }
    }

    /// <summary> A background worker of the plug-in. </summary>
    public interface IWorker { }
}

namespace Plugin.Sdk.Attributes
{
    /// <summary> The plug-in creates a class so marked when it starts. </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PrecreationAttribute : Attribute { }
}

namespace Plugin.Sdk.Wpf
{
    public static class PluginContext
    {
        /// <summary> The running plug-in's container. </summary>
        public static IContainer Container { get; set; }
    }
}

namespace Plugin.Sdk.Wpf.Validators
{
    /// <summary> A validator of a text that refuses a missing text instead of throwing. </summary>
    public abstract class BaseStringValidator : AbstractValidator<string>
    {
        protected override bool PreValidate(ValidationContext<string> context, ValidationResult result)
        {
            if (context.InstanceToValidate != null)
                return true;
            result.Errors.Add(new ValidationFailure(string.Empty, "Значение не задано"));
            return false;
        }
    }
}
