using System;

#pragma warning disable 1591
// ReSharper disable UnusedMember.Local
// ReSharper disable MemberCanBePrivate.Local
// ReSharper disable UnusedMember.Global
// ReSharper disable UnusedParameter.Local

namespace VisioTask.Annotations
{
	/// <summary>
	/// Indicates that the marked symbol is required for localization or not. 
	/// </summary>
	/// <example><code>
	/// public class Foo {
	///   [LocalizationRequiredAttribute(true)] private string str = "my string"; // Warning: Localizable string
	/// }
	/// </code>
	/// </example>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public sealed class LocalizationRequiredAttribute : Attribute
	{
		/// <summary>
		/// The parameterless form means the symbol does require localization.
		/// </summary>
		public LocalizationRequiredAttribute() : this(true)
		{
		}

		public LocalizationRequiredAttribute(bool required)
		{
			Required = required;
		}

		/// <summary>
		/// Set only through the constructor. It is marked so the getter is not reported as unused.
		/// </summary>
		[UsedImplicitly]
		public bool Required { get; private set; }

		/// <summary>
		/// Two instances are equal when their Required values match.
		/// </summary>
		public override bool Equals(object obj)
		{
			var attribute = obj as LocalizationRequiredAttribute;
			return attribute != null && attribute.Required == Required;
		}

		public override int GetHashCode()
		{
		    return base.GetHashCode();
		}
	}

	/// <summary>
	/// Indicates that the marked method builds string by format pattern and (optional) arguments. 
	/// Parameter, which contains format string, should be given in constructor. The format string 
	/// should be in <see cref="string.Format(IFormatProvider,string,object[])"/>-like form 
	/// </summary>
	/// <example><code>
	/// [StringFormatMethodAttribute("message")]
	/// public void ShowError(string message, params object[] args) { /* do something */ }
	/// 
	/// public void Foo() {
	///   ShowError("Failed: {0}"); // Warning: Non-existing argument in format string
	/// }
	/// </code>
	/// </example>
	[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple = false)]
	public sealed class StringFormatMethodAttribute : Attribute
	{
		/// <summary>
		/// The name is matched against the marked method's parameters by the analysis tool. It is
		/// not checked here.
		/// </summary>
		public StringFormatMethodAttribute(string formatParameterName)
		{
			FormatParameterName = formatParameterName;
		}

		[UsedImplicitly]
		public string FormatParameterName { get; private set; }
	}

	/// <summary>
	/// For a parameter that is expected to be one of the limited set of values.
	/// Specify fields of which type should be used as values for this parameter
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
	public sealed class InvokerParameterNameAttribute : Attribute
	{
	}

	/// <summary>
	/// Indicates that the function is used to notify attributes
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
	{
		/// <summary>
		/// The parameterless form leaves ParameterName null.
		/// </summary>
		public NotifyPropertyChangedInvocatorAttribute()
		{
		}

		public NotifyPropertyChangedInvocatorAttribute(string parameterName)
		{
			ParameterName = parameterName;
		}

		[UsedImplicitly]
		public string ParameterName { get; private set; }
	}

	/// <summary>
	/// Indicates that the marked parameter, field or property value can be null.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple = false)]
	public sealed class CanBeNullAttribute : Attribute
	{
	}

	/// <summary>
	/// Indicates that marked parameter, method return value, property or field value can not be null.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple = false)]
	public sealed class NotNullAttribute : Attribute
	{
	}

	/// <summary>
	/// Describes dependency between method input and output
	/// </summary>
	/// <syntax>
	/// <p>Function definition table syntax:</p>
	/// <list>
	/// 	<item>FDT      ::= FDTRow [;FDTRow]*</item>
	/// 	<item>FDTRow   ::= Input => Output | Output &lt;= Input</item>
	/// 	<item>Input    ::= ParameterName: Value [, Input]*</item>
	/// 	<item>Output   ::= [ParameterName: Value]* {halt|stop|void|nothing|Value}</item>
	/// 	<item>Value    ::= true | false | null | notnull | canbenull</item>
	/// </list>
	/// If method has single input parameter, it's name could be omitted.<br/><br/>
	/// Using <c>halt</c> (or <c>void</c>/<c>nothing</c>, which is the same) 
	/// for method output means that the methos doesn't return normally.
	/// <br/>
	/// Using <c>canbenull</c> annotation is only applicable for output parameters.<br/>
	/// You can use multiple [ContractAnnotation] for each FDT row, or use single 
	/// attribute with rows separated by semicolon.<br/><br/>
	/// 
	/// <code>
	/// <p>Examples:</p>
	/// [ContractAnnotation("=&gt; halt")]
	/// public void TerminationMethod()
	/// 
	/// [ContractAnnotation("halt &lt;= condition: false")]
	/// public void Assert(bool condition, string text) // Regular Assertion method
	/// 
	/// [ContractAnnotation("s:null => true")] 
	/// public bool IsNullOrEmpty(string s)   // String.IsNullOrEmpty 
	///
	/// [ContractAnnotation("null => null; notnull => new")]
	/// public object Transform(object data)
	/// 
	/// [ContractAnnotation("=> new[] {1,2,3}")]
	/// public IEnumerable&lt;int> ArrayFactory()
	/// 
	/// [ContractAnnotation("s:null => notnull")]
	/// public void RequiresNonEmptyString(string s)
	/// </code>
	/// </syntax>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class ContractAnnotationAttribute : Attribute
	{
		/// <summary>
		/// Forwards with forceFullStates false.
		/// </summary>
		public ContractAnnotationAttribute([NotNull] string fdt) : this (fdt, false)
		{
		}

		/// <summary>
		/// fdt is stored as given. The syntax described above is not parsed or validated here.
		/// </summary>
		public ContractAnnotationAttribute([NotNull] string fdt, bool forceFullStates)
		{
			FDT = fdt;
			ForceFullStates = forceFullStates;
		}

		public string FDT { get; private set; }
		public bool ForceFullStates { get; private set; }
	}


	/// <summary>
	/// Marker with no members for classes, interfaces and structs. Its meaning comes only from its
	/// presence.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct, AllowMultiple = false)]
	public sealed class CannotApplyEqualityOperatorAttribute : Attribute
	{
	}

	/// <summary>
	/// Applied to itself with typeof(Attribute), so classes marked with it are declared to need
	/// Attribute as a base. AllowMultiple lets several base types be required by repeating it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	[BaseTypeRequired(typeof(Attribute))]
	public sealed class BaseTypeRequiredAttribute : Attribute
	{
		public BaseTypeRequiredAttribute(Type baseType)
		{
			// Each constructor call gives a one-element array.
			BaseTypes = new[] { baseType };
		}

		public Type[] BaseTypes { get; private set; }
	}

	/// <summary>
	/// Indicates that the marked type is used implicitly (e.g. via reflection, in external library), 
	/// so this symbol will not be marked as unused (as well as by other usage inspections)
	/// </summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public sealed class UsedImplicitlyAttribute : Attribute
	{
		/// <summary>
		/// The defaults are kind Access | Assign | InstantiatedWithFixedConstructorSignature (1 | 2
		/// | 4 = 7) and target Itself (1).
		/// </summary>
		[UsedImplicitly]
		public UsedImplicitlyAttribute()
			: this(ImplicitUseKindFlags.Default, ImplicitUseTargetFlags.Default)
		{
		}

		/// <summary>
		/// The other constructors forward here, filling the argument they omit with its Default.
		/// </summary>
		[UsedImplicitly]
		public UsedImplicitlyAttribute(ImplicitUseKindFlags useKindFlags, ImplicitUseTargetFlags targetFlags)
		{
			UseKindFlags = useKindFlags;
			TargetFlags = targetFlags;
		}

		[UsedImplicitly]
		public UsedImplicitlyAttribute(ImplicitUseKindFlags useKindFlags)
			: this(useKindFlags, ImplicitUseTargetFlags.Default)
		{
		}

		[UsedImplicitly]
		public UsedImplicitlyAttribute(ImplicitUseTargetFlags targetFlags)
			: this(ImplicitUseKindFlags.Default, targetFlags)
		{
		}

		[UsedImplicitly]
		public ImplicitUseKindFlags UseKindFlags { get; private set; }

		[UsedImplicitly]
		public ImplicitUseTargetFlags TargetFlags { get; private set; }
	}

	/// <summary>
	/// Should be used on attributes and causes ReSharper 
	/// to not mark symbols marked with such attributes as unused
	/// (as well as by other usage inspections)
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class MeansImplicitUseAttribute : Attribute
	{
		/// <summary>
		/// Same constructors and defaults as UsedImplicitlyAttribute. It is limited to classes;
		/// PublicAPIAttribute below carries it.
		/// </summary>
		[UsedImplicitly]
		public MeansImplicitUseAttribute()
			: this(ImplicitUseKindFlags.Default, ImplicitUseTargetFlags.Default)
		{
		}

		[UsedImplicitly]
		public MeansImplicitUseAttribute(ImplicitUseKindFlags useKindFlags, ImplicitUseTargetFlags targetFlags)
		{
			UseKindFlags = useKindFlags;
			TargetFlags = targetFlags;
		}

		[UsedImplicitly]
		public MeansImplicitUseAttribute(ImplicitUseKindFlags useKindFlags)
			: this(useKindFlags, ImplicitUseTargetFlags.Default)
		{
		}

		[UsedImplicitly]
		public MeansImplicitUseAttribute(ImplicitUseTargetFlags targetFlags)
			: this(ImplicitUseKindFlags.Default, targetFlags)
		{
		}

		[UsedImplicitly]
		public ImplicitUseKindFlags UseKindFlags { get; private set; }

		/// <summary>
		/// Gets value indicating what is meant to be used
		/// </summary>
		[UsedImplicitly]
		public ImplicitUseTargetFlags TargetFlags { get; private set; }
	}

	/// <summary>
	/// Bit flags, combined with |. InstantiatedNoFixedConstructorSignature (8) is not part of
	/// Default.
	/// </summary>
	[Flags]
	public enum ImplicitUseKindFlags
	{
		/// <summary>
		/// Declared before the members it uses. C# resolves enum constants by name, not by order.
		/// </summary>
		Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
		/// <summary>
		/// Only entity marked with attribute considered used
		/// </summary>
		Access = 1,
		/// <summary>
		/// Indicates implicit assignment to a member
		/// </summary>
		Assign = 2,
		/// <summary>
		/// Indicates implicit instantiation of a type with fixed constructor signature.
		/// That means any unused constructor parameters won't be reported as such.
		/// </summary>
		InstantiatedWithFixedConstructorSignature = 4,
		/// <summary>
		/// Indicates implicit instantiation of a type
		/// </summary>
		InstantiatedNoFixedConstructorSignature = 8,
	}

	/// <summary>
	/// Specify what is considered used implicitly when marked
	/// with <see cref="MeansImplicitUseAttribute"/> or <see cref="UsedImplicitlyAttribute"/>
	/// </summary>
	[Flags]
	public enum ImplicitUseTargetFlags
	{
		/// <summary>
		/// Itself is 1 and WithMembers is Itself | Members = 3. WithInheritors (4) is in neither
		/// and must be set explicitly.
		/// </summary>
		Default = Itself,
		Itself = 1,
		/// <summary>
		/// Members of entity marked with attribute are considered used
		/// </summary>
		Members = 2,
		/// <summary> Inherited entities are considered used. </summary>
		WithInheritors = 4,
		/// <summary>Entity marked with attribute and all it's members considered used</summary>
		WithMembers = Itself | Members
	}

	/// <summary>
	/// Can be applied to symbols, which actually represent public API
	/// </summary>
	[MeansImplicitUse]
	public sealed class PublicAPIAttribute : Attribute
	{
		/// <summary>
		/// Carries MeansImplicitUse, so symbols marked with it count as used.
		/// </summary>
		public PublicAPIAttribute()
		{
		}

		/// <summary>
		/// The comment argument is accepted but not stored.
		/// </summary>
		public PublicAPIAttribute(string comment)
		{
		}
	}

	/// <summary>
	/// Tells code analysis engine if the parameter is completely handled when the invoked method is on stack.
	/// If the parameter is a delegate, indicates that delegate is executed while the method is executed.
	/// If the parameter is an enumerable, indicates that it is enumerated while the method is executed.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
	public sealed class InstantHandleAttribute : Attribute
	{
		public InstantHandleAttribute()
		{
		}
	}

	/// <summary>
	/// Indicates that a method does not make any observable state changes.
	/// The same as <code>System.Diagnostics.Contracts.PureAttribute</code>
	/// </summary>
	/// <example><code>
	/// [Pure] private int Multiply(int x, int y) { return x*y; }
	/// public void Foo() { 
	///   const int a=2, b=2;
	///   Multiply(a, b); // Waring: Return value of pure method is not used
	/// }
	/// </code></example>
	[AttributeUsage(AttributeTargets.Method, Inherited = true)]
	public sealed class PureAttribute : Attribute
	{
		public PureAttribute()
		{
		}
	}

	/// <summary>
	/// Indicates that a parameter is a path to a file or a folder within a web project.
	/// Path can be relative or absolute, starting from web root (~).
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public class PathReferenceAttribute : Attribute
	{
		/// <summary>
		/// The parameterless form leaves BasePath null.
		/// </summary>
		public PathReferenceAttribute()
		{
		}

		/// <summary>
		/// basePath is itself marked as a path reference.
		/// </summary>
		[UsedImplicitly]
		public PathReferenceAttribute([PathReference] string basePath)
		{
			BasePath = basePath;
		}

		[UsedImplicitly]
		public string BasePath { get; private set; }
	}

	// ASP.NET MVC attributes

	/// <summary>
	/// ASP.NET MVC attribute. If applied to a parameter, indicates that the parameter is an MVC action.
	/// If applied to a method, the MVC action name is calculated implicitly from the context. 
	/// Use this attribute for custom wrappers similar to
	/// <code>System.Web.Mvc.Html.ChildActionExtensions.RenderAction(HtmlHelper, String)</code>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
	public sealed class AspMvcActionAttribute : Attribute
	{
		/// <summary>
		/// The parameterless form leaves AnonymousProperty null.
		/// </summary>
		public AspMvcActionAttribute()
		{
		}

		public AspMvcActionAttribute(string anonymousProperty)
		{
			AnonymousProperty = anonymousProperty;
		}

		[UsedImplicitly]
		public string AnonymousProperty { get; private set; }
	}


	/// <summary>
	/// ASP.NET MVC attribute. Indicates that a parameter is an MVC area. 
	/// Use this attribute for custom wrappers similar to
	/// <code>System.Web.Mvc.Html.ChildActionExtensions.RenderAction(HtmlHelper, String)</code>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcAreaAttribute : PathReferenceAttribute
	{
		/// <summary>
		/// Calls only the parameterless base constructor, so the inherited BasePath stays null.
		/// </summary>
		[UsedImplicitlyAttribute]
		public AspMvcAreaAttribute()
		{
		}

		public AspMvcAreaAttribute(string anonymousProperty)
		{
			AnonymousProperty = anonymousProperty;
		}

		[UsedImplicitlyAttribute]
		public string AnonymousProperty { get; private set; }
	}

	/// <summary>
	/// ASP.NET MVC attribute. If applied to a parameter, indicates that the parameter is an MVC controller.
	/// If applied to a method, the MVC controller name is calculated implicitly from the context. 
	/// Use this attribute for custom wrappers similar to
	/// <code>System.Web.Mvc.Html.ChildActionExtensions.RenderAction(HtmlHelper, String, String)</code>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
	public sealed class AspMvcControllerAttribute : Attribute
	{
		/// <summary>
		/// The parameterless form leaves AnonymousProperty null.
		/// </summary>
		public AspMvcControllerAttribute()
		{
		}

		public AspMvcControllerAttribute(string anonymousProperty)
		{
			AnonymousProperty = anonymousProperty;
		}

		[UsedImplicitlyAttribute]
		public string AnonymousProperty { get; private set; }
	}

	/// <summary>
	/// ASP.NET MVC attribute. Indicates that a parameter is an MVC Master. Use this attribute 
	/// for custom wrappers similar to <code>System.Web.Mvc.Controller.View(String, String)</code>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcMasterAttribute : Attribute
	{}

	/// <summary>
	/// ASP.NET MVC attribute. Indicates that a parameter is an MVC model type. Use this attribute 
	/// for custom wrappers similar to 
	/// <code>System.Web.Mvc.Controller.View(String, Object)</code>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcModelTypeAttribute : Attribute
	{}

	/// <summary>
	/// ASP.NET MVC attribute. If applied to a parameter, indicates that the parameter 
	/// is an MVC partial view. If applied to a method, specifies a default MVC partial view name.
	/// Use this attribute for custom wrappers similar to
	/// <code>System.Web.Mvc.Controller.PartialView(String, Object)</code>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
	public sealed class AspMvcPartialViewAttribute : PathReferenceAttribute
	{}

	/// <summary>
	/// ASP.NET MVC attribute. If applied to a on a parameter, indicates that parameter is an MVC view.
	/// If applied to a method, specifies a default MVC view.
	/// Use this attribute for custom wrappers similar to
	/// <code>System.Web.Mvc.Controller.View(Object)</code>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
	public sealed class AspMvcViewAttribute : PathReferenceAttribute
	{}

	/// <summary>
	/// ASP.NET MVC attribute. Indicates that a parameter is an MVC display template.
	/// Use this attribute for custom wrappers similar to
	/// <code>System.Web.Mvc.Html.DisplayExtensions.DisplayForModel(HtmlHelper, String)</code>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcDisplayTemplateAttribute : Attribute
	{}

	/// <summary>
	/// ASP.NET MVC attribute. Indicates that a parameter is an MVC editor template.
	/// Use this attribute for custom wrappers similar to
	/// <code>System.Web.Mvc.Html.EditorExtensions.EditorForModel(HtmlHelper, String)</code>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcEditorTemplateAttribute : Attribute
	{}

	/// <summary>
	/// ASP.NET MVC attribute. Allows disabling all inspections in MVC views within a class or a method.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
	public sealed class AspMvcSupressViewErrorAttribute : Attribute
	{}

	/// <summary>
	/// Marker with no members for parameters and properties.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property)]
	public sealed class AspMvcActionSelectorAttribute : Attribute
	{
	}

	/// <summary>
	/// Marker with no members. Inherited = true also reports it on overriding members when
	/// attributes are read with inheritance.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, Inherited = true)]
	public sealed class RazorSectionAttribute : Attribute
	{
	}
}
