// Stand-in for ReactiveUI.Fody: the [Reactive] attribute, and the Fody weaver that rewrites the setter of each
// [Reactive] auto-property to this.RaiseAndSetIfChanged(ref <backing field>, value, "Name").
using System;
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace ReactiveUI.Fody.Helpers
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute { }
}

public sealed class ModuleWeaver : BaseModuleWeaver
{
    public override IEnumerable<string> GetAssembliesForScanning() => new[] { "ReactiveUI" };

    /// <summary>
    /// Only [Reactive] properties are woven here; ReactiveUI.Fody also weaves
    /// [ObservableAsProperty] properties, which this stub leaves as they are.
    /// </summary>
    public override void Execute()
    {
        var raiseAndSetIfChanged = ModuleDefinition.ImportReference(FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions")
            .Methods.Single(method => method.Name == "RaiseAndSetIfChanged"));

        foreach (var type in ModuleDefinition.GetTypes())
        foreach (var property in type.Properties)
        {
            var attribute = property.CustomAttributes.FirstOrDefault(item => item.AttributeType.FullName == "ReactiveUI.Fody.Helpers.ReactiveAttribute");
            if (attribute == null)
                continue;
            var field = type.Fields.SingleOrDefault(item => item.Name == $"<{property.Name}>k__BackingField")
                ?? throw new WeavingException($"{type.FullName}.{property.Name}: [Reactive] needs an auto-property");

            var call = new GenericInstanceMethod(raiseAndSetIfChanged);
            call.GenericArguments.Add(type);
            call.GenericArguments.Add(property.PropertyType);
            var body = property.SetMethod.Body;
            body.Instructions.Clear();
            var il = body.GetILProcessor();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldflda, field);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Ldstr, property.Name);
            il.Emit(OpCodes.Call, call);
            il.Emit(OpCodes.Pop);
            il.Emit(OpCodes.Ret);
            property.CustomAttributes.Remove(attribute);
        }
    }
}
