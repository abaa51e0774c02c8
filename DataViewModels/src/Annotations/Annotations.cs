using System;

namespace DataViewModels.Annotations
{
    /// <summary>
    /// Indicates that the value of the marked element could be <c>null</c> sometimes,
    /// so the check for <c>null</c> is necessary before its usage
    /// </summary>
    /// <example><code>
    /// [CanBeNull]
    /// public object Test()
    /// {
    ///   return null;
    /// }
    /// 
    /// public void UseTest()
    /// {
    ///   var p = Test();
    ///   var s = p.ToString();
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property |
                    AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Delegate,
                    AllowMultiple = false, Inherited = true)]
    public sealed class CanBeNullAttribute : Attribute { }

    /// <summary>
    /// Indicates that the value of the marked element could never be <c>null</c>.
    /// </summary>
    /// <example><code>
    /// [NotNull]
    /// public object Foo()
    /// {
    ///   return null;
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property |
                    AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Delegate,
                    AllowMultiple = false, Inherited = true)]
    public sealed class NotNullAttribute : Attribute { }

    /// <summary>
    /// Indicates that the marked method builds string by format pattern and (optional) arguments. 
    /// Parameter, which contains format string, should be given in constructor. 
    /// The format string should be in <see cref="string.Format(IFormatProvider,string,object[])"/>-like form
    /// </summary>
    /// <example><code>
    /// [StringFormatMethod("message")]
    /// public void ShowError(string message, params object[] args) { /* do something */ }
    /// 
    /// public void Foo()
    /// {
    ///   ShowError("Failed: {0}"); // Warning: Non-existing argument in format string
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method,
                    AllowMultiple = false, Inherited = true)]
    public sealed class StringFormatMethodAttribute : Attribute
    {
        /// <param name="formatParameterName">
        /// Specifies which parameter of an annotated method should be treated as format-string
        /// </param>
        public StringFormatMethodAttribute(string formatParameterName)
        {
            FormatParameterName = formatParameterName;
        }

        /// <summary>
        /// The private setters here and in the attributes below fix every value at construction.
        /// </summary>
        public string FormatParameterName { get; private set; }
    }

    /// <summary>
    /// Indicates that the function argument should be string literal and match one 
    /// of the parameters of the caller function.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    public sealed class InvokerParameterNameAttribute : Attribute { }

    /// <summary>
    /// Marks a method that raises a property change notification
    /// for the property named by its parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method,
               AllowMultiple = false, Inherited = true)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        /// <summary>
        /// With this constructor, ParameterName stays null.
        /// </summary>
        public NotifyPropertyChangedInvocatorAttribute(){}
        
        public NotifyPropertyChangedInvocatorAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; private set; }
    }

    /// <summary>
    /// Describes dependency between method input and output
    /// </summary>
    /// <syntax>
    ///   <p>Function Definition Table syntax:</p>
    ///   <list>
    ///     <item>
    ///       FDT      ::= FDTRow [;FDTRow]*
    ///     </item>
    ///     <item>
    ///       FDTRow   ::= Input =&gt; Output | Output &lt;= Input
    ///     </item>
    ///     <item>
    ///       Input    ::= ParameterName: Value [, Input]*
    ///     </item>
    ///     <item>
    ///       Output   ::= [ParameterName: Value]* {halt|stop|void|nothing|Value}
    ///     </item>
    ///     <item>
    ///       Value    ::= true | false | null | notnull | canbenull
    ///     </item>
    ///   </list>
    ///   If method has single input parameter, it's name could be omitted. <br/> Using <c>halt</c> (or <c>void</c>/<c>nothing</c>, 
    ///   which is the same) for method output means that methos doesn't return normally (throws or terminates the process)<br/>
    ///   Value <c>canbenull</c> is only applicable for output parameters<br/>
    ///   You can use multiple <c>[ContractAnnotation]</c> for each FDT row, or use single attribute with rows separated by semicolon<br/>
    /// </syntax>
    /// <examples><list>
    ///   <item><code>
    ///   [ContractAnnotation("s:null => true")]
    ///   public bool IsNullOrEmpty(string s)
    ///   </code></item>
    ///   <item><code>
    ///   [ContractAnnotation("halt &lt;= condition: false")]
    ///   public void Assert(bool condition, string text) // Regular Assertion method
    ///   </code></item>
    ///   <item><code>
    ///   [ContractAnnotation("s:null=>false; =>true,result:notnull; =>false, result:null")]
    ///   public bool TryParse(string s, out Person result)
    ///   </code></item>
    /// </list></examples>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public sealed class ContractAnnotationAttribute : Attribute
    {
        /// <summary>
        /// Forwards with forceFullStates false, which is the default documented on ForceFullStates.
        /// </summary>
        public ContractAnnotationAttribute([NotNull] string contract)
            : this(contract, false) { }

        public ContractAnnotationAttribute([NotNull] string contract, bool forceFullStates)
        {
            // The contract text is stored as given and not parsed here, so a malformed row is only
            // noticed by the tool that reads it.
            Contract = contract;
            ForceFullStates = forceFullStates;
        }

        /// <summary>
        /// Contract value
        /// </summary>
        public string Contract { get; private set; }

        /// <summary>
        /// <para>
        /// Only for tools and their development.
        /// </para>
        /// <para>
        /// Tool could use this flag to determine if it should provide full set of possible states in
        /// output. For example, with <c>ContractAnnotation("bool: true =&gt; true")</c> , ReSharper
        /// will suggest generating <c>false</c> state automatically (because non-validated
        /// <c>false</c> still satisfied this contract).
        /// </para>
        /// <para>
        /// Set <c>ForceFullStates</c> to <c>true</c> in case your implicit check is actually
        /// stricter than suggested. Alternatively, you could add explicit states in FDT syntax
        /// <c>"true, false =&gt; true"</c> (probably not a good practice as it exposes implementation
        /// details).
        /// </para>
        /// <para>
        /// Default value is <c>false</c>
        /// </para>
        /// </summary>
        public bool ForceFullStates { get; private set; }
    }

    /// <summary>
    /// Indicates weather the marked element should be localized or not
    /// </summary>
    /// <example><code>
    /// [LocalizationRequiredAttribute(true)]
    /// class Foo {
    ///   string str = "my string"; // Warning: Localizable string
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// With no argument, Required is true, so applying the attribute alone marks the element as
        /// needing localization.
        /// </summary>
        public LocalizationRequiredAttribute() : this(true) { }
        public LocalizationRequiredAttribute(bool required) 
        {
            Required = required;
        }
        public bool Required { get; private set; }
    }

    /// <summary>
    /// Indicates that the marked type is not supposed to be compared with other types by
    /// 'equal' and 'not equal' operators
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, AllowMultiple = false, Inherited = true)]
    public sealed class CannotApplyEqualityOperatorAttribute : Attribute
    {
        /// <summary>
        /// A marker only, with no arguments and no state.
        /// </summary>
        public CannotApplyEqualityOperatorAttribute() { }
    }

    /// <summary>
    /// When applied to a target attribute, specifies a requirement for a type, which is not inherited from <see cref="Attribute"/>,
    /// but which must inherit a decorated attribute
    /// </summary>
    /// <example><code>
    /// using System;
    /// using JetBrains.Annotations;
    /// namespace TestNamespace
    /// {
    ///     [BaseTypeRequired(typeof(IComponent)] // Specify requirement
    ///     public class ComponentAttribute : Attribute
    ///     {
    ///     }
    ///     
    ///     [Component] // ComponentAttribute requires implementing IComponent interface
    ///     class MyComponent : IComponent
    ///     {
    ///     }
    /// }
    /// </code></example>
    [BaseTypeRequired(typeof(Attribute))]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class BaseTypeRequiredAttribute : Attribute
    {
        /// <summary>
        /// The BaseTypeRequired(typeof(Attribute)) on this class itself requires that any type it
        /// decorates derives from Attribute.
        /// </summary>
        public BaseTypeRequiredAttribute([NotNull] Type baseType)
        {
            BaseType = baseType;
        }

        [NotNull] public Type BaseType { get; private set; }
    }

    /// <summary>
    /// Indicates that the marked symbol is used implicitly (e.g. via reflection, in external library),
    /// so this symbol will not be marked as unused (as well as by other usage inspections)
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class UsedImplicitlyAttribute : Attribute
    {
        /// <summary>
        /// Every overload ends in the two-argument constructor. An omitted set takes its Default:
        /// Access|Assign|InstantiatedWithFixedConstructorSignature, which is 7, and Itself, which
        /// is 1.
        /// </summary>
        public UsedImplicitlyAttribute() : this(ImplicitUseKindFlags.Default, ImplicitUseTargetFlags.Default) { }
        public UsedImplicitlyAttribute(ImplicitUseKindFlags useKindFlags) : this(useKindFlags, ImplicitUseTargetFlags.Default) { }
        public UsedImplicitlyAttribute(ImplicitUseTargetFlags targetFlags) : this(ImplicitUseKindFlags.Default, targetFlags) { }
        public UsedImplicitlyAttribute(ImplicitUseKindFlags useKindFlags, ImplicitUseTargetFlags targetFlags)
        {
            UseKindFlags = useKindFlags;
            TargetFlags = targetFlags;
        }

        public ImplicitUseKindFlags UseKindFlags { get; private set; }
        public ImplicitUseTargetFlags TargetFlags { get; private set; }
    }

    /// <summary>
    /// Should be used on attributes and causes ReSharper
    /// to not mark symbols marked with such attributes as unused
    /// (as well as by other usage inspections)
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class MeansImplicitUseAttribute : Attribute
    {
        /// <summary>
        /// Uses the same overload chain and defaults as UsedImplicitlyAttribute.
        /// </summary>
        public MeansImplicitUseAttribute() : this(ImplicitUseKindFlags.Default, ImplicitUseTargetFlags.Default) { }
        public MeansImplicitUseAttribute(ImplicitUseKindFlags useKindFlags) : this(useKindFlags, ImplicitUseTargetFlags.Default) { }
        public MeansImplicitUseAttribute(ImplicitUseTargetFlags targetFlags) : this(ImplicitUseKindFlags.Default, targetFlags) { }
        public MeansImplicitUseAttribute(ImplicitUseKindFlags useKindFlags, ImplicitUseTargetFlags targetFlags)
        {
            UseKindFlags = useKindFlags;
            TargetFlags = targetFlags;
        }

        /// <summary>
        /// Marked so that inspections do not report these properties as unused, since nothing in
        /// this file reads them.
        /// </summary>
        [UsedImplicitly]
        public ImplicitUseKindFlags UseKindFlags { get; private set; }

        [UsedImplicitly]
        public ImplicitUseTargetFlags TargetFlags { get; private set; }
    }

    /// <summary>
    /// Specify what is considered to be used implicitly when marked
    /// with <see cref="MeansImplicitUseAttribute"/> or <see cref="UsedImplicitlyAttribute"/>
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default combines bits 1, 2 and 4 into 7. Enum members may refer to members declared
        /// later in the same enum.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        /// <summary>Only entity marked with attribute considered used</summary>
        Access = 1,
        /// <summary>Indicates implicit assignment to a member</summary>
        Assign = 2,
        /// <summary>
        /// Indicates implicit instantiation of a type with fixed constructor signature.
        /// That means any unused constructor parameters won't be reported as such.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,
        /// <summary>Indicates implicit instantiation of a type</summary>
        InstantiatedNoFixedConstructorSignature = 8,
    }

    /// <summary>
    /// Specify what is considered to be used implicitly when marked
    /// with <see cref="MeansImplicitUseAttribute"/> or <see cref="UsedImplicitlyAttribute"/>
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Each value is a distinct power of two, so values combine with | without overlap. Default
        /// is Itself (1), and WithMembers is Itself|Members (3).
        /// </summary>
        Default = Itself,
        Itself = 1,
        /// <summary>Members of entity marked with attribute are considered used</summary>
        Members = 2,
        /// <summary>Inherited entities are considered used</summary>
        WithInheritors = 4,
        /// <summary>Entity marked with attribute and all its members considered used</summary>
        WithMembers = Itself | Members
    }

    /// <summary>
    /// This attribute is intended to mark publicly available API
    /// which should not be removed and so is treated as used 
    /// </summary>
    [MeansImplicitUse]
    public sealed class PublicAPIAttribute : Attribute
    {
        /// <summary>
        /// Because this class carries MeansImplicitUse, anything marked PublicAPI is treated as
        /// used. This constructor leaves Comment null.
        /// </summary>
        public PublicAPIAttribute() {}
        public PublicAPIAttribute([NotNull] string comment)
        {
            Comment = comment;
        }

        [NotNull] public string Comment { get; private set; }
    }

    /// <summary>
    /// Tells code analysis engine if the parameter is completely handled when the invoked method is on stack
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
    public sealed class InstantHandleAttribute : Attribute { }

    /// <summary>
    /// Indicates that the method doesn't contain observable side effects
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public sealed class PureAttribute : Attribute { }
}
