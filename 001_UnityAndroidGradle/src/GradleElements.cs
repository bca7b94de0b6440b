/*
 * Represents build-script blocks and their typed properties as a tree of elements that can be
 * cloned and rendered back to text. Each block class gives its script name to the BaseBlock
 * constructor, and its Clone method builds a copy through a private copy constructor and then
 * passes the copy to GradleUtils.SetCopiedDependencies. A property stores either a typed Value or
 * a RawValue string. Set clears the raw string, SetRaw is refused after a user-modified
 * non-default value, and ToString prefers the raw string and wraps the result in the form its
 * AssignType selects. Subclasses change only how the typed value is formatted and how CopyTo
 * copies into a target of exactly the same type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Unity.Android.Gradle
{
    /// <summary>
    /// Gradle pluginManagement block. Used to configure gradle plugins. For more information on pluginManagement block, refer to API documentation.
    /// </summary>
    /// <example>
    /// This example shows how to create pluginManagement block:
    /// <code>
    /// PluginManagement pluginManagement = new PluginManagement();
    ///
    /// // Add buildscript third party build tools repositories:
    /// Repositories repositories = pluginManagement.Repositories;
    /// repositories.AddRepository(Repositories.GradlePluginPortal);
    /// repositories.AddRepository("maven { url 'https://jitpack.io' }");
    /// </code>
    /// </example>
    public sealed class PluginManagement : BaseBlock
    {
        /// <summary>
        /// Both fields are assigned once, in the constructors. The public accessors below return
        /// them through GetElementWithValidation rather than returning the field directly.
        /// </summary>
        readonly Repositories m_Repositories = default;
        readonly Plugins m_Plugins = default;

        /// <summary>
        /// Repositories element is used to specify where project buildscript dependencies will be found. The values can include maven or flatDir entries and repository methods.
        /// </summary>
        public Repositories Repositories => GetElementWithValidation(m_Repositories);

        /// <summary>
        /// Plugins element is used to configure gradle plugins.
        /// </summary>
        public Plugins Plugins => GetElementWithValidation(m_Plugins);

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public PluginManagement() : base("pluginManagement")
        {
            // Each default child is passed through InitDefaultElement and the field keeps its
            // result. The copy constructor mirrors these two lines with CloneDefaultElement, so a
            // new default child added here needs a matching line there.
            m_Repositories = InitDefaultElement(new Repositories());
            m_Plugins = InitDefaultElement(new Plugins());
        }

        /// <summary>
        /// Copy constructor, used when cloning PluginManagement.
        /// </summary>
        /// <param name="pluginManagement">Input pluginManagement object that will be cloned</param>
        PluginManagement(PluginManagement pluginManagement) : base(pluginManagement)
        {
            // The children come from CloneDefaultElement applied to the source's fields, which
            // pairs with the InitDefaultElement calls in the public constructor.
            m_Repositories = CloneDefaultElement(pluginManagement.m_Repositories);
            m_Plugins = CloneDefaultElement(pluginManagement.m_Plugins);
        }

        /// <summary>
        /// The new element is built by the copy constructor and passed through
        /// GradleUtils.SetCopiedDependencies before it is returned. Every block in this file clones
        /// in this two-step way.
        /// </summary>
        internal override BaseElement Clone()
        {
            var newElement = new PluginManagement(this);
            GradleUtils.SetCopiedDependencies(newElement);
            return newElement;
        }
    }

    /// <summary>
    /// Block emitted as "plugins" that holds GradlePlugin children added through AddPlugin.
    /// </summary>
    public sealed class Plugins : BaseBlock
    {
        public Plugins() : base("plugins")
        {
        }

        private Plugins(Plugins plugins) : base(plugins)
        {
        }

        internal override BaseElement Clone()
        {
            // Same clone pattern as PluginManagement: copy constructor first, then
            // SetCopiedDependencies on the copy.
            var newElement = new Plugins(this);
            GradleUtils.SetCopiedDependencies(newElement);
            return newElement;
        }

        /// <summary>
        /// Wraps name, version and the apply flag, which defaults to true, in a GradlePlugin. It
        /// returns whatever AddIfDoesntExist gives back, so callers should keep the returned
        /// plugin.
        /// </summary>
        public GradlePlugin AddPlugin(string name, string version, bool apply=true)
        {
            var plugin = new GradlePlugin(name, version, apply);
            return AddIfDoesntExist(plugin);
        }
    }

    /// <summary>
    /// Block emitted as "productFlavors" whose children are Flavor blocks named by the caller.
    /// </summary>
    public sealed class ProductFlavors: BaseBlock
    {
        public ProductFlavors() : base("productFlavors")
        {
        }

        private ProductFlavors(ProductFlavors productFlavors) : base(productFlavors)
        {
        }

        internal override BaseElement Clone()
        {
            // Clone follows the same copy-constructor-then-SetCopiedDependencies order as the
            // other blocks.
            var newElement = new ProductFlavors(this);
            GradleUtils.SetCopiedDependencies(newElement);
            return newElement;
        }

        /// <summary>
        /// The flavor name becomes the child block's name. The result of AddIfDoesntExist is
        /// returned, not necessarily this local instance.
        /// </summary>
        public Flavor AddProductFlavor(string name)
        {
            var newFlavor = new Flavor(name);
            return AddIfDoesntExist(newFlavor);
        }
    }

    /// <summary>
    /// Block emitted as "repositories" whose entries are plain Element strings. The constants hold
    /// the exact script text of common repository calls.
    /// </summary>
    public sealed class Repositories : BaseBlock
    {
        /// <summary>
        /// Constant value for google repository, used to enable or disable google repository
        /// </summary>
        public const string Google = "google()";

        /// <summary>
        /// Constant value for maven repository, used to enable or disable maven repository
        /// </summary>
        public const string Maven = "maven()";

        /// <summary>
        /// Constant value for mavenCentral repository, used to enable or disable mavenCentral repository
        /// </summary>
        public const string MavenCentral = "mavenCentral()";

        /// <summary>
        /// Constant value for jcenter repository, used to enable or disable jcenter repository
        /// </summary>
        public const string JCenter = "jcenter()";

        /// <summary>
        /// Constant value for gradlePluginPortal repository, used to enable or disable gradlePluginPortal repository
        /// </summary>
        public const string GradlePluginPortal = "gradlePluginPortal()";

        /// <summary>
        /// Default Constructor
        /// </summary>
        public Repositories() : base("repositories")
        {
        }

        private Repositories(Repositories repositories) : base(repositories)
        {
        }

        internal override BaseElement Clone()
        {
            // Clone uses the copy constructor and then SetCopiedDependencies, like every block
            // here.
            var newElement = new Repositories(this);
            GradleUtils.SetCopiedDependencies(newElement);
            return newElement;
        }

        /// <summary>
        /// Adds a new dependency repository. If repository already exist in Dependencies block, method will not add a new one
        /// </summary>
        /// <param name="repository">Repository specifier, or one of the Google, Maven, MavenCentral, JCenter or GradlePluginPortal constants</param>
        /// <example>
        /// This example shows how to add new dependency repository:
        /// <code>
        /// Project project = new Project("MyAndroidProject");
        /// Dependencies dependencies = project.BuildScript().Dependencies();
        /// Repositories repositories = dependencies.Repositories;
        ///
        /// repositories.AddRepository(Repositories.Google);
        /// repositories.AddRepository(Repositories.Maven);
        /// </code>
        /// </example>
        public Element AddRepository(string repository)
        {
            // The specifier is stored verbatim as the element's RawValue. Constants such as
            // "google()" and free-form text such as a maven block therefore take the same path and
            // are written out unchanged.
            var newRepository = new Element(repository);
            return AddIfDoesntExist(newRepository);
        }
    }

    /// <summary>
    /// Named signing block with four properties. StoreFile is a plain Property&lt;string&gt; and
    /// renders its value unquoted, while the other three are PropertyString and render wrapped in
    /// double quotes.
    /// </summary>
    public sealed class SigningConfig : BaseBlock
    {
        /// <summary>
        /// The release application only signs issued by publishing. This release publishes the application by obtaining it after adding the Store File, Store Password, Key Password and Key Alias.
        /// </summary>
        public Property<string> StoreFile { get; }
        
        /// <summary>
        /// The release application only signs issued by publishing. Release obtains the application after adding Store File, Store Password, Key Password, and Key Alias.
        /// </summary>
        public PropertyString StorePassword { get; }
        
        /// <summary>
        /// The release application only signs issued by publishing. Release obtains it after adding the Store File, Store Password, Key Password and Key Alias.
        /// </summary>
        public PropertyString KeyAlias { get; }
        
        /// <summary>
        /// The release application only signs issued by publishing. Release obtains it after adding the Store File, Store Password, Key Password and Key Alias.
        /// </summary>
        public PropertyString KeyPassword { get; }

        /// <summary>
        /// Basic constructor. Used to create a signing configuration for apps with a specified name. The name cannot duplicate any custom build or default signaturing configuration.
        /// </summary>
        /// <param name="name">Signing Configuration name. </param>
        public SigningConfig(string name) : base(name)
        {
            // All four use AssignType.None, so they render as name, space, value. For example,
            // StoreFile set to file('a.jks') gives storeFile file('a.jks'), and StorePassword set
            // to abc gives storePassword "abc".
            StoreFile = InitDefaultElement(new Property<string>("storeFile"));
            StorePassword = InitDefaultElement(new PropertyString("storePassword"));
            KeyAlias = InitDefaultElement(new PropertyString("keyAlias"));
            KeyPassword = InitDefaultElement(new PropertyString("keyPassword"));
        }

        private SigningConfig(SigningConfig signingConfig) : base(signingConfig)
        {
            // Mirrors the four InitDefaultElement calls above. Any property added to the public
            // constructor needs a CloneDefaultElement line here too.
            StoreFile = CloneDefaultElement(signingConfig.StoreFile);
            StorePassword = CloneDefaultElement(signingConfig.StorePassword);
            KeyAlias = CloneDefaultElement(signingConfig.KeyAlias);
            KeyPassword = CloneDefaultElement(signingConfig.KeyPassword);
        }

        internal override BaseElement Clone()
        {
            // Clone calls the copy constructor and then SetCopiedDependencies, as the other blocks
            // do.
            var newSigningConfig = new SigningConfig(this);
            GradleUtils.SetCopiedDependencies(newSigningConfig);
            return newSigningConfig;
        }
    }

    /// <summary>
    /// Block emitted as "signingConfigs" whose children are SigningConfig blocks.
    /// </summary>
    public sealed class SigningConfigs : BaseBlock
    {
        public SigningConfigs() : base("signingConfigs")
        {
        }

        private SigningConfigs(SigningConfigs signingConfigs) : base(signingConfigs)
        {
        }

        internal override BaseElement Clone()
        {
            // Same copy-constructor-then-SetCopiedDependencies order as the other blocks.
            var newSigningConfigs = new SigningConfigs(this);
            GradleUtils.SetCopiedDependencies(newSigningConfigs);
            return newSigningConfigs;
        }

        /// <summary>
        /// Creates a SigningConfig with the given name and returns the result of AddIfDoesntExist.
        /// </summary>
        public SigningConfig AddSigningConfig(string name)
        {
            var signingConfig = new SigningConfig(name);
            return AddIfDoesntExist(signingConfig);
        }

        /// <summary>
        /// Overload for a SigningConfig built by the caller. The result of AddIfDoesntExist is
        /// discarded.
        /// </summary>
        public void AddSigningConfig(SigningConfig signingConfig)
        {
            AddIfDoesntExist(signingConfig);
        }

        /// <summary>
        /// Every custom block name asked for under this block becomes a SigningConfig of that name,
        /// so this block accepts arbitrary named children.
        /// </summary>
        internal override BaseBlock AddCustomBlockIfSupported(string name)
        {
            return AddSigningConfig(name);
        }
    }

    /// <summary>
    /// Class representing gradle element type.
    /// </summary>
    public class Element : BaseElement
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public Element() {}

        /// <summary>
        /// Constructor, used to initialize element with a raw string.
        /// </summary>
        /// <param name="value">Raw unformatted element string</param>
        public Element(string value)
        {
            // The whole value goes in as a raw string. An Element has no typed value, so RawValue
            // is its only content.
            RawValue = value;
        }

        public Element(Element element) : base(element)
        {
            // The copy constructor copies the raw string after the base copy runs. Clone relies on
            // it.
            RawValue = element.RawValue;
        }

        internal override BaseElement Clone()
        {
            return new Element(this);
        }
        
        /// <summary>
        /// The target must have exactly this runtime type. The check compares GetType values, so a
        /// subclass passed as the target is rejected with ArgumentException.
        /// </summary>
        internal virtual void CopyTo(Element element)
        {
            var elementType = element.GetType();

            if (elementType != GetType())
                throw new ArgumentException("Provided element is of a different type. Expecting " + GetType().Name 
                                            + ", received " + elementType.Name);
            
            // Goes through SetRaw on the target, so any override of SetRaw on the target runs. The
            // dependency ID list is then replaced with a new list that holds the same IDs, so
            // later edits to either list leave the other alone.
            element.SetRaw(RawValue);
            element.m_ElementDependenciesIDs = new List<uint>(m_ElementDependenciesIDs);
        }
        
        /// <summary>
        /// Uniqueness comes from the element ID, for example element(7) for ID 7. The raw text is
        /// not part of the name.
        /// </summary>
        public override string GetUniqueName()
        {
            return $"element({GetID()})";
        }
    }

    /// <summary>
    /// Base class representing gradle property type.
    /// </summary>
    public abstract class BaseProperty : BaseElement
    {
        /// <summary>
        /// Script name written before the value in ToString. It is fixed at construction and
        /// carried over by the copy constructor.
        /// </summary>
        readonly string m_Name;

        /// <summary>
        /// Gets the current value as a string
        /// </summary>
        /// <returns>Current value as a string</returns>
        internal abstract string GetValueAsString();

        /// <summary>
        /// Sets the value from a string
        /// </summary>
        /// <param name="value">The value to set</param>
        /// <param name="assignType">Assignment type</param>
        internal abstract void SetValueFromString(string value, AssignType assignType = AssignType.None);

        /// <summary>
        /// Current assignment form used by ToString. Set, SetRaw and SetValueFromString can change
        /// it.
        /// </summary>
        internal AssignType Assign { get; set; }

        /// <summary>
        /// Assignment form fixed at construction. Remove and Clear restore Assign to it, which
        /// undoes any form chosen by a later Set or SetRaw.
        /// </summary>
        internal AssignType DefaultAssign { get; }

        /// <summary>
        /// Gets property name
        /// </summary>
        /// <returns>Property name</returns>
        public string GetName() => m_Name;

        /// <summary>
        /// Basic Constructor.
        /// </summary>
        /// <param name="name">Property name</param>
        /// <param name="assignType">How property is assigned (=, *=, +=, etc)</param>
        internal BaseProperty(string name, AssignType assignType = AssignType.None)
        {
            // Assign and DefaultAssign start with the same value.
            m_Name = name;
            Assign = assignType;
            DefaultAssign = assignType;
        }

        internal BaseProperty(BaseProperty property) : base(property)
        {
            // Copies both the current and the default assignment form, so a clone renders the same
            // way and resets to the same default.
            m_Name = property.GetName();
            Assign = property.Assign;
            DefaultAssign = property.DefaultAssign;
        }

        /// <summary>
        /// Used to set a property by a raw string with assignment type.
        /// <remarks>
        /// Using this method might create properties that do not make sense for gradle compiler (combining Equals and Column assignments, etc)
        /// </remarks>
        /// </summary>
        /// <param name="rawString">Raw property string. If this value is set, all formatting will be ignored</param>
        /// <param name="assignType">How property is assigned (=, *=, +=, etc), default is empty string (no assignment)</param>
        public void SetRaw(string rawString, AssignType assignType)
        {
            // The call goes to the most-derived SetRaw. For Property<T> this runs the modification
            // check first, and Assign changes only if that check does not throw.
            SetRaw(rawString);
            Assign = assignType;
        }

        public override BaseElement Remove()
        {
            // The assignment form is reset before the base removal runs.
            Assign = DefaultAssign;
            return base.Remove();
        }

        public override void Clear()
        {
            // Same reset as Remove, followed by the base clear.
            Assign = DefaultAssign;
            base.Clear();
        }

        /// <summary>
        /// Checks that the target has exactly the same runtime type and gives it a copy of the
        /// dependency IDs. Copying the value itself is left to the overrides.
        /// </summary>
        internal virtual void CopyTo(BaseProperty property)
        {
            var propertyType = property.GetType();
            if (propertyType != GetType())
                throw new ArgumentException("Provided property is of a different type. Expecting " + GetType().Name 
                                            +", received " + propertyType.Name);
            
            property.m_ElementDependenciesIDs = new List<uint>(m_ElementDependenciesIDs);
            return;
        }
    }

    /// <summary>
    /// Typed property. A null or default(T) Value counts as unset, and ToString then produces
    /// nothing.
    /// </summary>
    public class Property<T>: BaseProperty
    {
        /// <summary>
        /// Typed value, accessible to subclasses. RawValue takes precedence over it when both are
        /// set.
        /// </summary>
        private protected T Value;
        
        internal Property(string name, AssignType assignType = AssignType.None): base(name, assignType) {}

        /// <summary>
        /// Only the copy constructor checks the type argument. Property&lt;int&gt; would throw here
        /// because 0 could not be told apart from unset, while uint?, bool?, string and enums pass
        /// because Nullable.GetUnderlyingType returns non-null for a nullable type or the type is a
        /// reference type or an enum.
        /// </summary>
        internal Property(Property<T> property) : base (property)
        {
            var typeOf = typeof(T);
            if (typeOf.IsValueType && Nullable.GetUnderlyingType(typeOf) == null && !typeOf.IsEnum)
                throw new ArgumentException("Property can only be reference type, nullable or Enum");
            Value = property.Value;
        }

        /// <summary>
        /// Stores the value directly without calling Set. m_UserModified and m_Version are
        /// therefore left untouched, and the parent checks in Set do not run.
        /// </summary>
        internal Property(string name, T value, AssignType assignType = AssignType.None) : base(name, assignType)
        {
            Value = value;
        }

        /// <summary>
        /// Typed reads are refused while this property or any parent holds a raw string, because
        /// the typed Value would not match what gets written. It may return null or default(T),
        /// meaning unset.
        /// </summary>
        public virtual T Get()
        {
            if (RawValue != null)
                throw new InvalidOperationException(
                    "Cannot get " + typeof(T).Name +
                    " value when raw value is set. Use GetRaw() method to get a raw string value");

            if (IsParentRaw())
            {
                var rawParent = GetTopLevelRawElement();
                throw new InvalidOperationException("Parent " + rawParent.GetUniqueName() + " has a raw string value. Unable get property " + GetUniqueName() + " value when raw value is set in one of the parents. Use GetRaw() method on the parent (" + rawParent.GetUniqueName() + ") to get a raw string value.");
            }
            
            return Value;
        }

        /// <summary>
        /// Returns the own raw string if there is one, otherwise the formatted typed value, which
        /// can be null when unset. Only a raw parent makes it throw.
        /// </summary>
        public override string GetRaw()
        {
            if (IsParentRaw())
            {
                var rawParent = GetTopLevelRawElement();
                throw new InvalidOperationException("Parent " + rawParent.GetUniqueName() + " has a raw string value. Unable get property " + GetUniqueName() + " raw value when raw value is set in one of the parents. Use GetRaw() method on the parent (" + rawParent.GetUniqueName() + ") to get a raw string value.");
            }
                
            
            return RawValue ?? GetValueAsFormattedString();
        }

        /// <summary>
        /// Renders nothing when the property has neither a raw string nor a non-default value.
        /// Otherwise the Assign form wraps the value: a PropertyUnsignedInteger named minSdk
        /// holding 21 gives minSdk = 21 with Equals, minSdk(21) with Parentheses and minSdk.set(21)
        /// with SetFunction. Any other AssignType value throws.
        /// </summary>
        public override string ToString()
        {
            if (RawValue == null && EqualityComparer<T>.Default.Equals(Value, default(T)))
                return null;

            var value = RawValue ?? GetValueAsFormattedString();
            return Assign switch
            {
                AssignType.None => GetName() + " " + value,
                AssignType.Equals => GetName() + " = " + value,
                AssignType.PlusEquals => GetName() + " += " + value,
                AssignType.Column => GetName() + " : " + value,
                AssignType.Parentheses => GetName() + "(" + value + ")",
                AssignType.Brackets => GetName() + " [" + value + "]",
                AssignType.EqualsBrackets => GetName() + " = [" + value + "]",
                AssignType.SetFunction => GetName() + ".set(" + value + ")",
                _ => throw new ArgumentException("Invalid assign value")
            };
        }

        /// <summary>
        /// Script-facing text. Subclasses override it to quote strings, lowercase booleans, join
        /// arrays or use enum descriptions, while GetValueAsString below stays unformatted.
        /// </summary>
        private protected virtual string GetValueAsFormattedString() => Value?.ToString();

        /// <summary>
        /// Plain text of the value, the counterpart of SetValueFromString.
        /// </summary>
        internal override string GetValueAsString() => Value?.ToString();

        /// <summary>
        /// Parses text with the TypeDescriptor converter for T; for uint?, "21" becomes 21. It
        /// writes Value directly, so unlike Set it skips the parent checks, does not mark the
        /// property modified and does not clear RawValue.
        /// </summary>
        internal override void SetValueFromString(string value, AssignType assignType = AssignType.None)
        {
            try
            {
                var converter = TypeDescriptor.GetConverter(typeof(T));
                Value = (T) converter.ConvertFromString(value);
                // Assign changes only after the conversion has succeeded.
                Assign = assignType;
            }
            catch
            {
                // Any conversion failure is replaced by a plain Exception that names the text and
                // the target type. The original exception is not kept.
                throw new Exception("Failed parsing property value. Trying to parse value ("+ value +") to type " + typeof(T).Name + ".");
            }
        }
        
        public override string GetUniqueName()
        {
            // Unique name is the property name plus its ID, for example minSdk(12), and appears in
            // every error message in this class.
            return $"{GetName()}({GetID()})";
        }
        
        internal override BaseElement Clone()
        {
            // Goes through the copy constructor, so the value-type check above runs on every
            // clone.
            return new Property<T>(this);
        }
        /// <summary>
        /// Sets the property value by a provided assignment type. Clears any modifications made by SetRaw.
        /// </summary>
        /// <param name="value">Property value</param>
        /// <param name="assignType">How property is assigned (=, *=, +=, etc)</param>
        public void Set(T value, AssignType assignType)
        {
            // Assign is set before the call to the virtual Set, so overrides such as
            // PropertyEnum.Set still apply their own checks.
            Assign = assignType;
            Set(value);
        }

        /// <summary>
        /// Sets the property value. Clears any modifications made by SetRaw.
        /// </summary>
        /// <param name="value">Property value</param>
        public virtual void Set(T value)
        {
            // A removed ancestor is checked first, then a raw ancestor. Either makes the call
            // throw before anything changes.
            if (ParentRemoved())
            {
                var removedParent = GetTopLevelCachedParent();
                throw new InvalidOperationException("Trying to set value for element (" + GetUniqueName() + ") when one of the parents (" + removedParent.GetUniqueName() + ") was removed from the file. Either add parent element (" + removedParent.GetUniqueName() + ") element to another included element as a child or reset it by using Clear() method.");
            }

            if (IsParentRaw())
            {
                var rawParent = GetTopLevelRawElement();
                throw new InvalidOperationException("Property (" + GetUniqueName() + ") has a parent " + rawParent.GetUniqueName() + " with a raw string value. Unable to set value for the property when one of the parents has a raw string value. Use Remove() method on the parent (" + rawParent.GetUniqueName() + ") to clear the property and then set the value.");
            }

            // m_UserModified is what makes a later SetRaw throw while the value is non-default.
            // m_Version goes up by one on each successful Set.
            m_UserModified = true;
            m_Version++;
            // The raw string has to be cleared because ToString and GetRaw prefer RawValue and Get
            // throws while it is set. Without this line the new value would be hidden.
            RawValue = null;
            Value = value;
        }

        /// <summary>
        /// Refuses only when the value is both non-default and user-modified. SetRaw is still
        /// allowed after Set(null), after Clear or Remove (which reset Value), and after a value
        /// given to the constructor.
        /// </summary>
        public override void SetRaw(string rawString)
        {
            if (!EqualityComparer<T>.Default.Equals(Value, default(T)) && m_UserModified)
            {
                throw new InvalidOperationException("Unable to set a raw string for element (" + GetUniqueName() + "). Property was already modified. Remove any previous modifications to the element in the script to be able to set raw value.You can also use Clear() method to clear the property and set the raw string afterwards");
            }
            // The typed Value is not cleared here. It stays stored, but RawValue takes precedence
            // when rendering.
            base.SetRaw(rawString);
        }

        public override BaseElement Remove()
        {
            // Value is reset before the base removal, so a removed property renders nothing and a
            // later SetRaw is allowed.
            Value = default(T);
            return base.Remove();
        }

        public override void Clear()
        {
            // Value is reset for the same reason as in Remove, then the base clear runs.
            Value = default(T);
            base.Clear();
        }

        /// <summary>
        /// After the base check and ID copy, a typed value is copied with the target's Set and a
        /// raw one with the target's SetRaw, so the target's own checks apply. The target keeps its
        /// own Assign.
        /// </summary>
        internal override void CopyTo(BaseProperty property)
        {
            base.CopyTo(property);
            // The cast cannot fail, because base.CopyTo has already required the exact same
            // runtime type.
            var propertyInst = (Property<T>)property;
            if (RawValue == null)
                propertyInst.Set(Get());
            else
                propertyInst.SetRaw(GetRaw());
        }
    }
    
    /// <summary>
    /// Unsigned integer property. A null uint? means unset and renders nothing.
    /// </summary>
    public sealed class PropertyUnsignedInteger: Property<uint?>
    {
        internal PropertyUnsignedInteger(string name, AssignType assignType = AssignType.None): base(name, assignType)
        {
        }

        internal PropertyUnsignedInteger(PropertyUnsignedInteger property) : base(property)
        {
        }

        internal PropertyUnsignedInteger(string name, uint? value, AssignType assignType = AssignType.None) : base(name, value, assignType)
        {
        }

        internal override BaseElement Clone()
        {
            // The clone comes from this class's copy constructor, so the copy is still a
            // PropertyUnsignedInteger.
            return new PropertyUnsignedInteger(this);
        }

        internal override void CopyTo(BaseProperty property)
        {
            base.CopyTo(property);
            // The cast matches the exact type already checked by the base CopyTo.
            var propertyInst = (PropertyUnsignedInteger)property;
            if (RawValue == null)
                propertyInst.Set(Get());
            else
                propertyInst.SetRaw(GetRaw());
        }
    }

    /// <summary>
    /// Enum property. The zero value, default(T), is reserved as unset: Set rejects it and ToString
    /// renders nothing for it.
    /// </summary>
    public sealed class PropertyEnum<T>: Property<T> where T : Enum
    {
        internal PropertyEnum(string name, AssignType assignType = AssignType.None) : base(name, assignType)
        {
        }

        /// <summary>
        /// Unlike the value constructor of Property&lt;T&gt;, this one goes through Set. A default
        /// value therefore throws here, and the property starts out marked as user-modified.
        /// </summary>
        internal PropertyEnum(string name, T value, AssignType assignType = AssignType.None): base(name, assignType)
        {
            Set(value);
        }

        internal PropertyEnum(PropertyEnum<T> property) : base (property)
        {
        }

        /// <summary>
        /// Reflection looks up the public static enum field whose value equals the argument. Single
        /// throws if no field matches, for example an undefined number, or if two members share
        /// that value.
        /// </summary>
        static string GetDescriptionFromValue(T value)
        {
            var enumDescription = (DescriptionAttribute)Attribute.GetCustomAttribute(value.GetType()
                .GetFields(BindingFlags.Public | BindingFlags.Static)
                .Single(x => x.GetValue(null).Equals(value)), typeof(DescriptionAttribute));

            // If description is null, return a string value.
            // If it "null" (a string), return an actual null
            // If its an empty string, or has a custom string, return the string

            var enumString = enumDescription?.Description;
            // A member marked Description("arm64-v8a") renders as arm64-v8a, and one with no
            // attribute renders as its member name. A "null" description yields null, so ToString
            // writes only the name and a separator.
            return (enumString != null && enumString != "null") ? enumString : enumString == "null" ? null : value.ToString();
        }

        /// <summary>
        /// default(T) cannot be stored, because ToString would treat it as unset.
        /// </summary>
        public override void Set(T value)
        {
            if (EqualityComparer<T>.Default.Equals(value, default(T)))
                throw new ArgumentException("Value cannot be set to: " + default(T) + "!");
            base.Set(value);
        }

        internal override BaseElement Clone()
        {
            // The clone uses the copy constructor, which keeps the enum type argument.
            return new PropertyEnum<T>(this);
        }

        private protected override string GetValueAsFormattedString()
        {
            // Script text comes from the enum member's description, not from its numeric value.
            return GetDescriptionFromValue(Value);
        }

        internal override void CopyTo(BaseProperty property)
        {  
            base.CopyTo(property);
            // The cast matches the exact type already checked by the base CopyTo. The typed path
            // goes through the overridden Set.
            var propertyInst = (PropertyEnum<T>)property;
            if (RawValue == null)
                propertyInst.Set(Get());
            else
                propertyInst.SetRaw(GetRaw());
        }
    }

    /// <summary>
    /// String property whose value renders inside double quotes.
    /// </summary>
    public sealed class PropertyString: Property<string>
    {
        internal PropertyString(string name, AssignType assignType = AssignType.None) : base(name, assignType)
        {
        }

        internal PropertyString(PropertyString property) : base(property)
        {
        }

        internal PropertyString(string name, string value, AssignType assignType = AssignType.None) : base(name, value, assignType)
        {
            // The base constructor has already stored the value, and this line writes it again.
            Value = value;
        }

        internal override BaseElement Clone()
        {
            // The clone comes from this class's copy constructor.
            return new PropertyString(this);
        }

        private protected override string GetValueAsFormattedString()
        {
            // abc renders as "abc" with the quotes included. Null stays null, so ToString renders
            // nothing.
            return Value != null ? "\"" + Value + "\"" : null;
        }

        internal override void CopyTo(BaseProperty property)
        {  
            base.CopyTo(property);
            var propertyInst = (PropertyString)property;
            if (RawValue == null)
                propertyInst.Set(Get());
            else
                propertyInst.SetRaw(GetRaw());
        }
    }

    /// <summary>
    /// String array property. The elements are quoted and joined with a comma and a space.
    /// </summary>
    public sealed class PropertyStringArray : Property<string[]>
    {
        const string k_Separator = ", ";
        
        internal PropertyStringArray(string name, AssignType assignType = AssignType.None) : base(name, assignType)
        {
        }

        internal PropertyStringArray(PropertyStringArray property) : base(property)
        {
        }

        internal PropertyStringArray(string name, string[] value, AssignType assignType = AssignType.None) : base(
            name, value, assignType)
        {
        }

        internal override BaseElement Clone()
        {
            // The clone comes from this class's copy constructor.
            return new PropertyStringArray(this);
        }

        private protected override string GetValueAsFormattedString()
        {
            // {"a","b"} becomes "a", "b", and EqualsBrackets on abiFilters gives abiFilters =
            // ["a", "b"]. An empty array is not null and gives an empty string, so Brackets
            // renders abiFilters [].
            return Value != null ?
                string.Join(k_Separator, Value.Select(v => "\"" + v + "\"")) + "" : null;
        }

        internal override string GetValueAsString()
        {
            // Joins with a bare comma and no quotes, matching the Split in SetValueFromString:
            // {"a","b"} becomes a,b.
            return Value != null ?
                string.Join(',', Value) : null;
        }

        internal override void SetValueFromString(string value, AssignType assignType = AssignType.None)
        {
            try
            {
                // A null argument throws inside Split. The catch below turns it into a plain
                // Exception with the original message appended.
                Value = value.Split(',');
                Assign = assignType;
            }
            catch(Exception e)
            {
                throw new Exception("Failed parsing property value. Trying to parse value ("+ value +") to type PropertyStringArray.\n" + e.Message);
            }
        }

        internal override void CopyTo(BaseProperty property)
        {  
            base.CopyTo(property);
            var propertyInst = (PropertyStringArray)property;
            // Unlike the sibling classes, the source's Assign is passed to the two-argument Set
            // and SetRaw, so the target also takes on the assignment form.
            if (RawValue == null)
                propertyInst.Set(Get(), Assign);
            else
                propertyInst.SetRaw(GetRaw(), Assign);
        }
    }

    /// <summary>
    /// Boolean property. A null bool? means unset and renders nothing.
    /// </summary>
    public sealed class PropertyBoolean: Property<bool?>
    {
        internal PropertyBoolean(string name, AssignType assignType = AssignType.None) : base(name, assignType)
        {
        }

        internal PropertyBoolean(PropertyBoolean property) : base(property)
        {
        }

        internal PropertyBoolean(string name, bool? value, AssignType assignType = AssignType.None) : base(name, value, assignType)
        {
        }

        internal override BaseElement Clone()
        {
            // The clone comes from this class's copy constructor.
            return new PropertyBoolean(this);
        }

        /// <summary>
        /// bool.ToString gives True or False, so the result is lowercased to true or false.
        /// </summary>
        private protected override string GetValueAsFormattedString() => Value?.ToString().ToLowerInvariant();

        internal override void CopyTo(BaseProperty property)
        {  
            base.CopyTo(property);
            // The cast matches the exact type already checked by the base CopyTo.
            var propertyInst = (PropertyBoolean)property;
            if (RawValue == null)
                propertyInst.Set(Get());
            else
                propertyInst.SetRaw(GetRaw());
        }
    }
}
