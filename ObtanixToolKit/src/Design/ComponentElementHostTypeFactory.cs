/*
 * Builds a WinForms ElementHost subclass at run time for each view-model type, then creates an
 * instance of it around a given view-model object. CreateComponentElementHost checks the type
 * cache. On a miss, CreateNewType defines the host type and adds it to the cache: a field holding
 * the view model, a constructor that stores it and subscribes to its PropertyChanged event,
 * forwarding properties, Location and Size overrides and a Dispose override, all defined before
 * CreateType seals the type. Location and Size flow both ways: view-model changes reach the
 * control through the emitted ViewModelPropertyChanged handler, and moving or resizing the control
 * reaches the view model through the emitted OnLocationChanged and OnSizeChanged overrides.
 * InitializeProperties then copies chosen view-model values onto the new host.
 */
using Obtanix.Sid;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.WpfUtility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Design
{
    /// <summary>
    /// Each factory instance owns its own dynamic assembly and module, so emitted types are shared
    /// only among hosts created by the same factory.
    /// </summary>
    public class ComponentElementHostTypeFactory
    {
        private const string ViewModelPropertyChangedMethodName = "ViewModelPropertyChanged";
        private const string LocationPropertyName = "Location";
        private const string SizePropertyName = "Size";
        private AssemblyBuilder _assemblyBuilder;
        private ModuleBuilder _moduleBuilder;
        /// <summary>
        /// Maps a view model's runtime type to the ElementHost subclass emitted for it. Only
        /// CreateNewType adds to it, and the key check before that call keeps DefineType from being
        /// asked for the same type name twice.
        /// </summary>
        private Dictionary<Type, Type> _componentElementHostTypes;

        public ComponentElementHostTypeFactory()
        {
            _componentElementHostTypes = new Dictionary<Type, Type>();

            AppDomain currentAppDomain = AppDomain.CurrentDomain;
            AssemblyName name = new AssemblyName("ComponentElementHostAssembly");
            // Run access means the emitted types can be instantiated in this process but not
            // saved.
            _assemblyBuilder = currentAppDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Run);
            _moduleBuilder = _assemblyBuilder.DefineDynamicModule("ComponentElementHost.dll");
        }

        /// <summary>
        /// The cache key is viewModel.GetType(), the runtime type, so two subclasses of one view
        /// model get separate host types. implementICompatibleParameterDescriptorsFactoryProvider
        /// only matters on the first call for a type; later calls reuse the cached type whatever
        /// they pass.
        /// </summary>
        public ElementHost CreateComponentElementHost(object viewModel, System.Linq.Expressions.Expression<Func<object>>[] propertiesToInitialize, bool implementICompatibleParameterDescriptorsFactoryProvider)
        {
            if (!_componentElementHostTypes.ContainsKey(viewModel.GetType()))
            {
                CreateNewType(viewModel, implementICompatibleParameterDescriptorsFactoryProvider);
            }
            // Activator matches the emitted one-argument constructor, which stores viewModel and
            // hooks its PropertyChanged event before InitializeProperties runs.
            ElementHost elementHost = (ElementHost)Activator.CreateInstance(_componentElementHostTypes[viewModel.GetType()], new object[] { viewModel });
            InitializeProperties(elementHost, viewModel, propertiesToInitialize);

            return elementHost;
        }

        /// <summary>
        /// The view-model type must expose a PropertyChanged event, Location and Size properties
        /// with public getters and setters whose types match Control.Location and Control.Size, and
        /// a public parameterless Dispose method. The emitted IL looks each of these up by name on
        /// that type.
        /// </summary>
        private void CreateNewType(object viewModel, bool implementICompatibleParameterDescriptorsFactoryProvider)
        {
            Type viewModelType = viewModel.GetType();
            TypeBuilder typeBuilder = GetTypeBuilder(viewModel);
            FieldBuilder viewModelFieldBuilder = typeBuilder.DefineField("_viewModel", viewModelType, FieldAttributes.Private);
            MethodBuilder viewModelPropertyChangedMethodBuilder = CreatePropertyChangedMethod(typeBuilder, viewModelFieldBuilder);
            // FamANDAssem | Family equals the Public access value (2 | 4 = 6), so this constructor
            // and the one below are public, which Activator needs. This one calls ElementHost's
            // parameterless constructor and is chained from the view-model constructor.
            ConstructorBuilder defaultConstructorBuilder = typeBuilder.DefineDefaultConstructor(MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.SpecialName | MethodAttributes.RTSpecialName);

            //
            // New constructor
            //

            ConstructorBuilder constructorBuilder = typeBuilder.DefineConstructor(
                MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.SpecialName |
                MethodAttributes.RTSpecialName,
                CallingConventions.Standard,
                new Type[] { viewModelType });

            constructorBuilder.DefineParameter(1, ParameterAttributes.In, "viewModel");

            ILGenerator constructorIL = constructorBuilder.GetILGenerator();
            // The emitted body is: call the default constructor; this._viewModel = viewModel;
            // _viewModel.PropertyChanged += new PropertyChangedEventHandler(this,
            // ViewModelPropertyChanged). The field is stored before it is reloaded for the
            // subscription.
            constructorIL.Emit(OpCodes.Ldarg_0);
            constructorIL.Emit(OpCodes.Call, defaultConstructorBuilder);
            constructorIL.Emit(OpCodes.Ldarg_0);
            constructorIL.Emit(OpCodes.Ldarg_1);
            constructorIL.Emit(OpCodes.Stfld, viewModelFieldBuilder);
            constructorIL.Emit(OpCodes.Ldarg_0);
            constructorIL.Emit(OpCodes.Ldfld, viewModelFieldBuilder);
            constructorIL.Emit(OpCodes.Ldarg_0);
            constructorIL.Emit(OpCodes.Ldftn, viewModelPropertyChangedMethodBuilder);
            // A delegate is built from a target object and a method pointer (the Ldarg_0 and Ldftn
            // pair above). Delegate types have a single constructor for that, so index 0 is it.
            ConstructorInfo PropertyChangedEventHandlerConstructor = typeof(PropertyChangedEventHandler).GetConstructors()[0];
            constructorIL.Emit(OpCodes.Newobj, PropertyChangedEventHandlerConstructor);
            // add_PropertyChanged is the event's add accessor, looked up on the view-model type
            // itself and called on the stored _viewModel.
            constructorIL.Emit(OpCodes.Callvirt, viewModelFieldBuilder.FieldType.GetMethod("add_PropertyChanged"));
            constructorIL.Emit(OpCodes.Ret);

            // Set the TypeDescriptionProviderAttribute for the new class so that the PropertyGrid
            // will know which instance's properties to display.
            ConstructorInfo typeDescriptionProviderAttributeConstructor = typeof(TypeDescriptionProviderAttribute).GetConstructor(new Type[] { typeof(string) });
            // The string argument is viewModelType.ToString(), the namespace-qualified type name
            // without an assembly name.
            typeBuilder.SetCustomAttribute(new CustomAttributeBuilder(typeDescriptionProviderAttributeConstructor, new object[] { viewModelType.ToString() }));

            //
            // New Dispose method
            //

            CreateDisposeMethod(typeBuilder, viewModelFieldBuilder);

            //
            // Properties
            //

            foreach (PropertyInfo p in viewModelType.GetProperties())
            {
                // Avoid declaring properties that may already be fields in System.Windows.Forms.Control
                if (typeof(ElementHost).GetProperty(p.Name) != null)
                {
                    // Location and Size are among the skipped names, because ElementHost already
                    // has them. That is why they are synced through the event handler and the
                    // On...Changed overrides rather than through forwarding properties.
                    continue;
                }

                // GetSetMethod() without arguments returns only a public setter, so a property
                // with a non-public setter, or none, gets a get-only forwarder.
                MethodInfo setMethod = p.GetSetMethod();
                if (setMethod != null &&
                    setMethod.IsPublic)
                {
                    CreateReadWriteProperty(typeBuilder, p, viewModelFieldBuilder);
                }
                else
                {
                    CreateReadOnlyVirtualProperty(typeBuilder, p, viewModelFieldBuilder);
                }
            }

            //
            // OnLocationChanged method
            //

            CreateOnChangedMethod(typeBuilder, viewModelFieldBuilder, LocationPropertyName);

            //
            // OnSizeChanged method
            //

            CreateOnChangedMethod(typeBuilder, viewModelFieldBuilder, SizePropertyName);

            // Only the interface is declared here. Its members must already be matched by methods
            // emitted above or inherited from ElementHost, or CreateType fails.
            if (implementICompatibleParameterDescriptorsFactoryProvider)
	        {
                typeBuilder.AddInterfaceImplementation(typeof(ICompatibleTypesFilterProvider));
	        }

            // CreateType comes last because no members can be added after it. The finished Type is
            // what Activator instantiates.
            _componentElementHostTypes.Add(viewModelType, typeBuilder.CreateType());
        }

        /// <summary>
        /// The type name is the view model's full name plus "ElementHost", for example
        /// Ns.PumpViewModel becomes Ns.PumpViewModelElementHost. DefineType rejects a second type
        /// of the same name in the module, which the cache avoids.
        /// </summary>
        private TypeBuilder GetTypeBuilder(object viewModel)
        {
            String typeSignature = viewModel.GetType().ToString() + "ElementHost";

            return _moduleBuilder.DefineType(
                typeSignature,
                TypeAttributes.Public |
                    TypeAttributes.Class |
                    TypeAttributes.AutoClass |
                    TypeAttributes.AnsiClass |
                    TypeAttributes.BeforeFieldInit |
                    TypeAttributes.AutoLayout,
                typeof(ElementHost));
        }

        /// <summary>
        /// Emits private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e),
        /// the delegate target the constructor subscribes. It copies only Location or Size from the
        /// view model onto the control; any other property name falls through to the return.
        /// </summary>
        private MethodBuilder CreatePropertyChangedMethod(TypeBuilder typeBuilder, FieldBuilder viewModelFieldBuilder)
        {
            MethodBuilder viewModelPropertyChangedMethodBuilder = typeBuilder.DefineMethod(
                ViewModelPropertyChangedMethodName,
                MethodAttributes.Private,
                typeof(void),
                new Type[] { typeof(Object), typeof(PropertyChangedEventArgs) });

            ILGenerator generator = viewModelPropertyChangedMethodBuilder.GetILGenerator();
            System.Reflection.Emit.Label propertyIsNotLocationLabel = generator.DefineLabel();
            System.Reflection.Emit.Label endMethodLabel = generator.DefineLabel();
            generator.DeclareLocal(typeof(bool));

            // if (e.PropertyName == LocationPropertyName)
            // {
            generator.Emit(OpCodes.Ldarg_2);
            generator.Emit(OpCodes.Callvirt, typeof(PropertyChangedEventArgs).GetProperty("PropertyName").GetGetMethod());
            generator.Emit(OpCodes.Ldstr, LocationPropertyName);
            generator.Emit(OpCodes.Callvirt, typeof(String).GetMethod("Equals", new Type[] { typeof(String) }));
            // Comparing the Equals result with 0 inverts it. A match gives false and falls through
            // to the copy; a mismatch gives true and jumps to the next check.
            generator.Emit(OpCodes.Ldc_I4_0);
            generator.Emit(OpCodes.Ceq);
            generator.Emit(OpCodes.Stloc_0);
            generator.Emit(OpCodes.Ldloc_0);
            generator.Emit(OpCodes.Brtrue_S, propertyIsNotLocationLabel);
            //         Location = _viewModel.Location;
            generator.Emit(OpCodes.Ldarg_0);
            // This second this-reference is used to read _viewModel. The first, already on the
            // stack, is the target of Control's Location setter called below.
            generator.Emit(OpCodes.Ldarg_0);
            generator.Emit(OpCodes.Ldfld, viewModelFieldBuilder);
            generator.Emit(OpCodes.Callvirt, viewModelFieldBuilder.FieldType.GetProperty(LocationPropertyName).GetGetMethod());
            generator.Emit(OpCodes.Call, typeof(Control).GetProperty(LocationPropertyName).GetSetMethod());
            // }
            generator.Emit(OpCodes.Br_S, endMethodLabel);

            // else if (e.PropertyName == SizePropertyName)
            // {
            generator.MarkLabel(propertyIsNotLocationLabel);
            generator.Emit(OpCodes.Ldarg_2);
            generator.Emit(OpCodes.Callvirt, typeof(PropertyChangedEventArgs).GetProperty("PropertyName").GetGetMethod());
            generator.Emit(OpCodes.Ldstr, SizePropertyName);
            generator.Emit(OpCodes.Callvirt, typeof(String).GetMethod("Equals", new Type[] { typeof(String) }));
            generator.Emit(OpCodes.Ldc_I4_0);
            generator.Emit(OpCodes.Ceq);
            generator.Emit(OpCodes.Stloc_0);
            generator.Emit(OpCodes.Ldloc_0);
            generator.Emit(OpCodes.Brtrue_S, endMethodLabel);
            //         Size = _viewModel.Size;
            generator.Emit(OpCodes.Ldarg_0);
            generator.Emit(OpCodes.Ldarg_0);
            generator.Emit(OpCodes.Ldfld, viewModelFieldBuilder);
            generator.Emit(OpCodes.Callvirt, viewModelFieldBuilder.FieldType.GetProperty(SizePropertyName).GetGetMethod());
            generator.Emit(OpCodes.Call, typeof(Control).GetProperty(SizePropertyName).GetSetMethod());
            // }
            generator.MarkLabel(endMethodLabel);

            generator.Emit(OpCodes.Ret);

            return viewModelPropertyChangedMethodBuilder;
        }

        /// <summary>
        /// Emits protected virtual On{Location|Size}Changed(EventArgs). With the same name,
        /// signature and Virtual but no NewSlot, it overrides Control's method. The body writes the
        /// control's current value into the view model, then calls Control's version with Call
        /// rather than Callvirt. That is a base call, so it does not re-enter this override, and
        /// Control still raises its LocationChanged or SizeChanged event.
        /// </summary>
        private void CreateOnChangedMethod(TypeBuilder typeBuilder, FieldBuilder viewModelFieldBuilder, string propertyName)
        {
            string onChangedMethodName = String.Format("On{0}Changed", propertyName);

            MethodBuilder onPropertyChangedMethodBuilder = typeBuilder.DefineMethod(
                onChangedMethodName,
                MethodAttributes.Family | MethodAttributes.HideBySig | MethodAttributes.Virtual,
                typeof(void),
                new Type[] { typeof(EventArgs) });

            ILGenerator il = onPropertyChangedMethodBuilder.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, viewModelFieldBuilder);
            il.Emit(OpCodes.Ldarg_0);
            // Control's getter runs on this, giving the host's new Location or Size, which is
            // passed to the view model's same-named setter.
            il.Emit(OpCodes.Call, typeof(Control).GetProperty(propertyName).GetGetMethod());
            il.Emit(OpCodes.Callvirt, viewModelFieldBuilder.FieldType.GetProperty(propertyName).GetSetMethod());
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Call, typeof(Control).GetMethod(onChangedMethodName, BindingFlags.Instance | BindingFlags.NonPublic));
            il.Emit(OpCodes.Ret);
        }

        /// <summary>
        /// Emits protected override void Dispose(bool disposing). ElementHost's Dispose(bool) runs
        /// first; then a non-null _viewModel has its Dispose() called and the field is cleared, so
        /// a repeated Dispose skips the view model. The view model is disposed whatever the
        /// disposing flag is.
        /// </summary>
        private void CreateDisposeMethod(TypeBuilder typeBuilder, FieldBuilder viewModelFieldBuilder)
        {
            string disposeMethodName = "Dispose";

            MethodBuilder onPropertyChangedMethodBuilder = typeBuilder.DefineMethod(
                disposeMethodName,
                MethodAttributes.Family | MethodAttributes.HideBySig | MethodAttributes.Virtual,
                typeof(void),
                new Type[] { typeof(bool) });

            ILGenerator il = onPropertyChangedMethodBuilder.GetILGenerator();
            il.Emit(OpCodes.Nop);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            // Both visibility flags plus FlattenHierarchy find the Dispose(bool) that ElementHost
            // declares or inherits. Call makes it a non-virtual base call, so the override does
            // not invoke itself.
            il.Emit(OpCodes.Call, typeof(ElementHost).GetMethod(disposeMethodName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.FlattenHierarchy, null, new Type[] { typeof(bool) }, null));
            il.Emit(OpCodes.Nop);

            System.Reflection.Emit.Label viewModelIsNullLabel = il.DefineLabel();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, viewModelFieldBuilder);
            il.Emit(OpCodes.Brfalse_S, viewModelIsNullLabel);

            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, viewModelFieldBuilder);
            il.Emit(OpCodes.Callvirt, viewModelFieldBuilder.FieldType.GetMethod(disposeMethodName));

            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldnull);
            il.Emit(OpCodes.Stfld, viewModelFieldBuilder);

            il.MarkLabel(viewModelIsNullLabel);
            il.Emit(OpCodes.Ret);
        }

        /// <summary>
        /// Emits a property of the same name and type whose getter and setter both call through to
        /// _viewModel. Reads and writes made through the host therefore land on the view model
        /// itself. Public combined with Virtual makes both accessors public virtual.
        /// </summary>
        private void CreateReadWriteProperty(TypeBuilder typeBuilder, PropertyInfo property, FieldBuilder viewModelFieldBuilder)
        {
            PropertyBuilder propertyBuilder = typeBuilder.DefineProperty(property.Name, PropertyAttributes.None, property.PropertyType, null);

            // Create the property get method
            MethodAttributes getMethodAttributes = MethodAttributes.Public | MethodAttributes.SpecialName |
                                                   MethodAttributes.HideBySig | MethodAttributes.Virtual |
                                                   MethodAttributes.FamANDAssem | MethodAttributes.Family;

            MethodBuilder getMethodBuilder = typeBuilder.DefineMethod("get_" + property.Name, getMethodAttributes, property.PropertyType, Type.EmptyTypes);

            ILGenerator getMethodGenerator = getMethodBuilder.GetILGenerator();
            getMethodGenerator.DeclareLocal(property.PropertyType);
            getMethodGenerator.Emit(OpCodes.Ldarg_0);
            getMethodGenerator.Emit(OpCodes.Ldfld, viewModelFieldBuilder);
            getMethodGenerator.Emit(OpCodes.Callvirt, viewModelFieldBuilder.FieldType.GetProperty(property.Name).GetGetMethod());
            getMethodGenerator.Emit(OpCodes.Stloc_0);
            getMethodGenerator.Emit(OpCodes.Ldloc_0);
            getMethodGenerator.Emit(OpCodes.Ret);

            propertyBuilder.SetGetMethod(getMethodBuilder);

            // Create the property set method
            MethodAttributes setMethodAttributes = MethodAttributes.Public | MethodAttributes.SpecialName |
                                                   MethodAttributes.HideBySig | MethodAttributes.Virtual |
                                                   MethodAttributes.FamANDAssem | MethodAttributes.Family;

            MethodBuilder setMethodBuilder = typeBuilder.DefineMethod("set_" + property.Name, setMethodAttributes, null, new Type[] { property.PropertyType });

            ILGenerator setMethodGenerator = setMethodBuilder.GetILGenerator();
            setMethodGenerator.Emit(OpCodes.Ldarg_0);
            setMethodGenerator.Emit(OpCodes.Ldfld, viewModelFieldBuilder);
            setMethodGenerator.Emit(OpCodes.Ldarg_1);
            setMethodGenerator.Emit(OpCodes.Callvirt, viewModelFieldBuilder.FieldType.GetProperty(property.Name).GetSetMethod());
            setMethodGenerator.Emit(OpCodes.Ret);

            propertyBuilder.SetSetMethod(setMethodBuilder);

            // Attributes are re-created from their constructor and constructor arguments only;
            // named field and property settings on the source attribute are not carried over.
            // Copying them lets property browsers see the same attribute metadata on the host's
            // property.
            foreach (CustomAttributeData cad in property.CustomAttributes)
            {
                List<object> ctorParams = new List<object>();
                foreach (CustomAttributeTypedArgument arg in cad.ConstructorArguments)
                {
                    ctorParams.Add(arg.Value);
                }
                propertyBuilder.SetCustomAttribute(new CustomAttributeBuilder(cad.Constructor, ctorParams.ToArray()));
            }
        }

        /// <summary>
        /// Same as CreateReadWriteProperty minus the setter: a get-only property that reads
        /// _viewModel's public getter and carries the same attributes.
        /// </summary>
        private void CreateReadOnlyVirtualProperty(TypeBuilder typeBuilder, PropertyInfo property, FieldBuilder viewModelFieldBuilder)
        {
            PropertyBuilder propertyBuilder = typeBuilder.DefineProperty(property.Name, PropertyAttributes.None, property.PropertyType, null);

            // Create the property get method
            MethodAttributes getMethodAttributes = MethodAttributes.Public | MethodAttributes.SpecialName |
                                                   MethodAttributes.HideBySig | MethodAttributes.Virtual |
                                                   MethodAttributes.FamANDAssem | MethodAttributes.Family;

            MethodBuilder getMethodBuilder = typeBuilder.DefineMethod("get_" + property.Name, getMethodAttributes, property.PropertyType, Type.EmptyTypes);

            ILGenerator getMethodGenerator = getMethodBuilder.GetILGenerator();
            getMethodGenerator.DeclareLocal(property.PropertyType);
            getMethodGenerator.Emit(OpCodes.Ldarg_0);
            getMethodGenerator.Emit(OpCodes.Ldfld, viewModelFieldBuilder);
            getMethodGenerator.Emit(OpCodes.Callvirt, viewModelFieldBuilder.FieldType.GetProperty(property.Name).GetGetMethod());
            getMethodGenerator.Emit(OpCodes.Stloc_0);
            getMethodGenerator.Emit(OpCodes.Ldloc_0);
            getMethodGenerator.Emit(OpCodes.Ret);

            propertyBuilder.SetGetMethod(getMethodBuilder);

            foreach (CustomAttributeData cad in property.CustomAttributes)
            {
                List<object> ctorParams = new List<object>();
                foreach (CustomAttributeTypedArgument arg in cad.ConstructorArguments)
                {
                    ctorParams.Add(arg.Value);
                }
                propertyBuilder.SetCustomAttribute(new CustomAttributeBuilder(cad.Constructor, ctorParams.ToArray()));
            }
        }

        /// <summary>
        /// Each expression's Name() gives a property name that is looked up on both the view
        /// model's type and the generated host type, and the view model's value is written through
        /// the host property. For names the property loop skipped, such as Location or Size, this
        /// sets ElementHost's own property and so seeds the control. For forwarded names, the host
        /// setter writes the value straight back into the view model. A name missing from either
        /// type makes GetProperty return null, and the call then throws.
        /// </summary>
        private void InitializeProperties(ElementHost elementHost, object viewModel, System.Linq.Expressions.Expression<Func<object>>[] propertiesToInitialize)
        {
            foreach (System.Linq.Expressions.Expression<Func<object>> e in propertiesToInitialize)
            {
                PropertyInfo viewModelProperty = viewModel.GetType().GetProperty(e.Name());

                elementHost.GetType().GetProperty(e.Name()).SetValue(elementHost, viewModelProperty.GetValue(viewModel, null));
            }
        }
    }
}
