/*
 * Declares small internal sealed classes that forward single calls to Unity, the game's API,
 * Harmony's AccessTools, reflection and the base class library, plus the LitJson delegates,
 * interface and enums that a JSON reader and writer build on. Most classes hold static fields
 * typed as the class itself, and many add static SetParams overloads whose last parameter is one
 * of those instances. Overloads are chosen at compile time by the other parameters' types, and
 * most of them never read the last parameter. Where a class has a static constructor, it creates
 * some of its instances, and SetParams compares the passed instance by reference to choose between
 * two or three operations. Fields the constructor skips stay null, and a null selector falls
 * through to the last branch. The string-decoder classes at the end throw NotSupportedException
 * for every key, so any caller of them gets that exception instead of a string.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections;
using System.Diagnostics;
using UnityEngine;
using System.Reflection;
using System.Linq;
using LitJson;

namespace RuntimeSupport
{
    /// <summary>
    /// Keeps one static slot, DeleteField, of its own type. DefineField and EnableField let callers
    /// test the slot and read it without touching the field directly.
    /// </summary>
    internal class RuntimeState
    {
        static private bool isInitialized;
        /// <summary>
        /// Shared slot read by EnableField and tested by DefineField. As a static reference field
        /// it starts as null.
        /// </summary>
        internal static RuntimeState DeleteField;
        internal static void AssetField()
        {
            int count;
            TimeSpan span;
            DateTime time;
        }
        /// <summary>
        /// Returns true exactly while DeleteField is null, so it is true before any assignment and
        /// false once an instance is stored.
        /// </summary>
        internal static bool DefineField() { return DeleteField == null; }
        /// <summary>
        /// Returns the slot as it stands, which is null until something assigns it. Checking
        /// DefineField first avoids dereferencing null.
        /// </summary>
        internal static RuntimeState EnableField() { return DeleteField; }
    }
}
namespace LitJson
{
  /// <summary>
  /// Untyped export callback that writes obj through the given writer. Because obj is object, the
  /// callback has to cast it to the type it handles.
  /// </summary>
  internal delegate void ExporterFunc (object obj, JsonWriter writer);

  /// <summary>
  /// Typed variant of ExporterFunc, so the callback receives T directly and needs no cast.
  /// </summary>
  internal delegate void ExporterFunc<T> (T obj, JsonWriter writer);

  /// <summary>
  /// A single node type that can be viewed as a list, an ordered dictionary or a scalar. The Is*
  /// properties and GetJsonType tell a caller which of those views holds meaningful data.
  /// </summary>
  internal interface IJsonWrapper : IList, ICollection, IEnumerable, IOrderedDictionary, IDictionary
  {
    /// <summary>
    /// There are seven Is* flags, one for each JsonType member except None: Array, Boolean, Double,
    /// Int, Long, Object and String.
    /// </summary>
    bool IsArray { get; }
    bool IsBoolean { get; }
    bool IsDouble { get; }
    bool IsInt { get; }
    bool IsLong { get; }
    bool IsObject { get; }
    bool IsString { get; }

    /// <summary>
    /// Scalar readers, one per scalar JsonType. GetJsonType reports the node's current kind, so a
    /// caller can pick the matching getter.
    /// </summary>
    bool GetBoolean ();
    double GetDouble ();
    int GetInt ();
    JsonType GetJsonType ();
    long GetLong ();
    string GetString ();

    /// <summary>
    /// Scalar writers mirroring the getters. SetJsonType changes the node's kind without supplying
    /// a value.
    /// </summary>
    void SetBoolean (bool val);
    void SetDouble (double val);
    void SetInt (int val);
    void SetJsonType (JsonType type);
    void SetLong (long val);
    void SetString (string val);

    /// <summary>
    /// The parameterless overload returns the JSON text as a string. The writer overload appends to
    /// an existing JsonWriter, which lets a node be written inside a larger document.
    /// </summary>
    string ToJson ();
    void ToJson (JsonWriter writer);
  }

  /// <summary>
  /// Untyped import conversion from one object to another; the caller must cast the result.
  /// </summary>
  internal delegate object ImporterFunc (object input);

  /// <summary>
  /// Typed import conversion from a TJson input to a TValue result.
  /// </summary>
  internal delegate TValue ImporterFunc<TJson,TValue> (TJson input);

  /// <summary>
  /// All three members are public fields of a struct, so assigning or passing a PropertyMetadata
  /// copies them and changes to a copy do not reach the original.
  /// </summary>
  internal struct PropertyMetadata {
    public MemberInfo Info;
    public bool       IsField;
    public Type       Type;
  }

  /// <summary>
  /// Values follow declaration order from 0: InArray is 0, InObject 1, NotAProperty 2, Property 3
  /// and Value 4.
  /// </summary>
  internal enum Condition {
    InArray,
    InObject,
    NotAProperty,
    Property,
    Value
  }

  /// <summary>
  /// None is 0, so default(JsonToken) is None. The rest count up in order: ObjectStart 1,
  /// PropertyName 2, ObjectEnd 3, ArrayStart 4, ArrayEnd 5, Int 6, Long 7, Double 8, String 9,
  /// Boolean 10, Null 11.
  /// </summary>
  internal enum JsonToken {
    None,

    ObjectStart,
    PropertyName,
    ObjectEnd,

    ArrayStart,
    ArrayEnd,

    Int,
    Long,
    Double,

    String,

    Boolean,
    Null
  }

  /// <summary>
  /// None is 0 and is the default. Object 1, Array 2, String 3, Int 4, Long 5, Double 6 and Boolean
  /// 7 follow.
  /// </summary>
  internal enum JsonType {
    None,

    Object,
    Array,
    String,
    Int,
    Long,
    Double,
    Boolean
  }

  /// <summary>
  /// Numbering starts at 65536 and each later member adds one: Number is 65537, Char 65542, Text
  /// 65543 and String 65552. default(ParserToken) is 0, which matches no named member.
  /// </summary>
  internal enum ParserToken {
    // Lexer tokens
    None = 65536,
    Number,
    True,
    False,
    Null,
    CharSeq,
    Char,

    // Parser Rules
    Text,
    Object,
    ObjectPrime,
    Pair,
    PairRest,
    Array,
    ArrayPrime,
    Value,
    ValueRest,
    String,

    // End of Input
    End,

    /// <summary>
    /// Last member, so it holds the highest value: 65536 plus 18, which is 65554.
    /// </summary>
    Epsilon
  }

  /// <summary>
  /// Factory that takes no arguments and returns a new wrapper node.
  /// </summary>
  internal delegate IJsonWrapper WrapperFactory ();
}
/// <summary>
/// Wrapper whose only method returns a constant rotation.
/// </summary>
internal sealed class Account
{
    internal static Account PatchProperty;
    /// <summary>
    /// Ignores f and always returns Quaternion.identity, which is no rotation.
    /// </summary>
    internal static Quaternion SetParams(Account f) => Quaternion.identity;
}
internal sealed class AccountParams
{
    internal static AccountParams CloneGlobal;
}
internal sealed class Adapter
{
    internal static Adapter OrderProperty;
}
internal sealed class AdapterParams
{
    internal static AdapterParams PatchGlobal;
}
internal sealed class Advisor
{
    internal static Advisor InitProperty;
}
internal sealed class AdvisorParams
{
    internal static AdvisorParams SetupGlobal;
}
/// <summary>
/// Groups four overloads that perform actions. The compiler picks one by the static type of the
/// first argument, and none of them reads f.
/// </summary>
internal sealed class Algo
{
    /// <summary>
    /// Algo has no static constructor, so these twelve fields start as null. Any of them, or null
    /// itself, works as the last argument because SetParams ignores it.
    /// </summary>
    internal static Algo FlushParams;
    internal static Algo CancelParams;
    internal static Algo InterruptParams;
    internal static Algo StopProperty;
    internal static Algo QueryIndexer;
    internal static Algo GetIndexer;
    internal static Algo PrintIndexer;
    internal static Algo IncludeSingleton;
    internal static Algo CustomizeSingleton;
    internal static Algo FillSingleton;
    internal static Algo UpdateGlobal;
    internal static Algo OrderGlobal;
    /// <summary>
    /// Writes the BepInEx configuration file out through ConfigFile.Save.
    /// </summary>
    internal static void SetParams(BepInEx.Configuration.ConfigFile config, Algo f) => config.Save();
    /// <summary>
    /// Destroys the networked object through its ZNetView.
    /// </summary>
    internal static void SetParams(ZNetView view, Algo f) => view.Destroy();
    /// <summary>
    /// Starts playback on the audio source.
    /// </summary>
    internal static void SetParams(AudioSource source, Algo f) => source.Play();
    /// <summary>
    /// Fires the TimedDestruction component at once.
    /// </summary>
    internal static void SetParams(TimedDestruction destruction, Algo f) => destruction.Trigger();
}
internal sealed class AlgoParams
{
    internal static AlgoParams SelectSingleton;
    internal static AlgoParams CollectSingleton;
    /// <summary>
    /// Creates both selector instances before first use. Only SelectSingleton changes which test
    /// the method below runs.
    /// </summary>
    static AlgoParams() { SelectSingleton = new AlgoParams(); CollectSingleton = new AlgoParams(); }
    /// <summary>
    /// If f is SelectSingleton, the result is a.IsSubclassOf(b), which is strict, so a equal to b
    /// gives false. Any other f, including null, gives a.IsAssignableFrom(b), which runs the other
    /// way. Example: a = object, b = string gives false then true; a = string, b = object gives
    /// true then false.
    /// </summary>
    internal static bool SetParams(Type a, Type b, AlgoParams f) => f == SelectSingleton ? a.IsSubclassOf(b) : a.IsAssignableFrom(b);
}
internal sealed class Annotation
{
    internal static Annotation ResolveParams;
    internal static Annotation PostProperty;
    internal static Annotation CollectIndexer;
    internal static Annotation FillIndexer;
    internal static Annotation ViewSingleton;
    internal static Annotation FindGlobal;
}
internal sealed class AnnotationParams
{
    internal static AnnotationParams InterruptSingleton;
    internal static AnnotationParams DestroyGlobal;
    internal static AnnotationParams InvokeGlobal;
    /// <summary>
    /// Writes the delegate into the field on target through reflection; for a static field, target
    /// is ignored. Because value is typed MulticastDelegate, only delegates can be stored through
    /// this overload.
    /// </summary>
    internal static void SetParams(FieldInfo field, object target, MulticastDelegate value, AnnotationParams f) => field.SetValue(target, value);
}
internal sealed class Attr
{
    internal static Attr CalculateParams;
    /// <summary>
    /// Returns the game's ZNetScene.instance singleton and ignores f.
    /// </summary>
    internal static ZNetScene SetParams(Attr f) => ZNetScene.instance;
}
internal sealed class AttrParams
{
    internal static AttrParams RateSingleton;
}
/// <summary>
/// Code in the global namespace that writes Attribute gets this class rather than System.Attribute.
/// Members of the global namespace are looked up before the types brought in by using directives.
/// </summary>
internal sealed class Attribute
{
    internal static Attribute DeleteProperty;
    internal static Attribute MoveIndexer;
    /// <summary>
    /// Creates the two selectors. DeleteProperty picks Lerp below, and MoveIndexer, like any other
    /// value, picks MoveTowards.
    /// </summary>
    static Attribute() { DeleteProperty = new Attribute(); MoveIndexer = new Attribute(); }
    /// <summary>
    /// With DeleteProperty, t is a fraction clamped to 0..1; otherwise t is the largest distance to
    /// move. Example a = (0,0,0), b = (10,0,0), t = 0.5: Lerp gives (5,0,0) and MoveTowards gives
    /// (0.5,0,0).
    /// </summary>
    internal static Vector3 SetParams(Vector3 a, Vector3 b, float t, Attribute f) => f == DeleteProperty ? Vector3.Lerp(a, b, t) : Vector3.MoveTowards(a, b, t);
}
internal sealed class AttributeParams
{
    internal static AttributeParams ManageGlobal;
}
internal sealed class Authentication
{
    internal static Authentication CollectParams;
}
internal sealed class AuthenticationParams
{
    internal static AuthenticationParams AwakeSingleton;
    internal static AuthenticationParams ViewGlobal;
}
internal sealed class Base
{
    internal static Base TestIndexer;
    /// <summary>The game's prefabs by name; the ninja's heal effects are taken from here.</summary>
    internal static Dictionary<string, GameObject> Prefabs => ZNetScene.instance.m_prefabs.GroupBy(p => p.name).ToDictionary(g => g.Key, g => g.First());
    /// <summary>The player's class skill level, 0 to 100; the plugin sets it with the skill data.</summary>
    internal static Func<Player, float> Get_skill;
    /// <summary>
    /// Resets length elements starting at index to their default value. Array.Clear throws if that
    /// range falls outside the array.
    /// </summary>
    internal static void SetParams(Array array, int index, int length, Base f) => Array.Clear(array, index, length);
}
internal sealed class BaseParams
{
    internal static BaseParams MoveSystem;
}
/// <summary>
/// Four overloads that set one boolean state each, chosen by the type of the first argument. None
/// of them reads f.
/// </summary>
internal sealed class Bridge
{
    internal static Bridge RevertParams;
    internal static Bridge CalcProperty;
    internal static Bridge DisableProperty;
    internal static Bridge CreateProperty;
    internal static Bridge IncludeIndexer;
    internal static Bridge ConnectIndexer;
    internal static Bridge SearchIndexer;
    internal static Bridge LoginIndexer;
    internal static Bridge AssetIndexer;
    /// <summary>
    /// Activates or deactivates the whole GameObject; a deactivated object's components stop
    /// receiving updates.
    /// </summary>
    internal static void SetParams(GameObject go, bool value, Bridge f) => go.SetActive(value);
    /// <summary>
    /// Enables or disables only this collider, leaving the GameObject active.
    /// </summary>
    internal static void SetParams(Collider collider, bool value, Bridge f) => collider.enabled = value;
    /// <summary>
    /// Passes the flag to ZNetView.SetPersistent.
    /// </summary>
    internal static void SetParams(ZNetView view, bool value, Bridge f) => view.SetPersistent(value);
    /// <summary>
    /// Turns gravity on or off for this rigidbody only.
    /// </summary>
    internal static void SetParams(Rigidbody body, bool value, Bridge f) => body.useGravity = value;
}
internal sealed class BridgeParams
{
    internal static BridgeParams QueryGlobal;
}
internal sealed class Broadcaster
{
    internal static Broadcaster PublishProperty;
    internal static Broadcaster DestroyIndexer;
    /// <summary>
    /// Starts the routine on owner and returns its Coroutine handle. The routine runs on owner, so
    /// it ends if owner's GameObject is destroyed or deactivated.
    /// </summary>
    internal static Coroutine SetParams(MonoBehaviour owner, IEnumerator routine, Broadcaster f) => owner.StartCoroutine(routine);
}
internal sealed class BroadcasterParams
{
    internal static BroadcasterParams ConcatGlobal;
}
internal sealed class Callback
{
    internal static Callback LogoutParams;
    internal static Callback PopProperty;
    internal static Callback RestartProperty;
    internal static Callback SortSingleton;
    /// <summary>
    /// Returns the Transform of the component's GameObject.
    /// </summary>
    internal static Transform SetParams(Component component, Callback f) => component.transform;
    /// <summary>
    /// Same as the Component overload, but starts from the GameObject.
    /// </summary>
    internal static Transform SetParams(GameObject go, Callback f) => go.transform;
}
internal sealed class CallbackParams
{
    internal static CallbackParams NewIndexer;
}
internal sealed class CallbackProperty
{
    internal static CallbackProperty VerifySystem;
    /// <summary>
    /// Resolves a metadata token to its method within module. A token that does not name a method
    /// in that module makes the call throw.
    /// </summary>
    internal static MethodBase SetParams(Module module, int token, CallbackProperty f) => module.ResolveMethod(token);
}
internal sealed class Candidate
{
    internal static Candidate RemoveProperty;
    internal static Candidate CalculateProperty;
    /// <summary>
    /// Creates both selectors. Only CalculateProperty switches the comparison below to equality.
    /// </summary>
    static Candidate() { RemoveProperty = new Candidate(); CalculateProperty = new Candidate(); }
    /// <summary>
    /// CalculateProperty gives a == b; any other f, including RemoveProperty and null, gives a !=
    /// b. These are UnityEngine.Object operators, which treat a destroyed object as equal to null.
    /// </summary>
    internal static bool SetParams(UnityEngine.Object a, UnityEngine.Object b, Candidate f) => f == CalculateProperty ? a == b : a != b;
}
internal sealed class CandidateParams
{
    internal static CandidateParams PushGlobal;
}
internal sealed class ClassParams
{
    internal static ClassParams DeleteIndexer;
    internal static ClassParams RunSingleton;
}
internal sealed class ClassProperty
{
    internal static ClassProperty CalculateSystem;
}
internal sealed class Client
{
    internal static Client VisitProperty;
    internal static Client GetProperty;
    internal static Client ValidateProperty;
    internal static Client CancelProperty;
    internal static Client MapIndexer;
    internal static Client OrderIndexer;
    internal static Client EnableIndexer;
    internal static Client DeleteSingleton;
    /// <summary>
    /// Creates three of the eight selectors. Only VisitProperty and CancelProperty have branches
    /// below, so EnableIndexer and the five null fields all take the last branch.
    /// </summary>
    static Client() { VisitProperty = new Client(); CancelProperty = new Client(); EnableIndexer = new Client(); }
    /// <summary>
    /// VisitProperty returns the world position, CancelProperty the forward axis, and any other
    /// selector the right axis. For example, passing MapIndexer (null) returns t.right.
    /// </summary>
    internal static Vector3 SetParams(Transform t, Client f) => f == VisitProperty ? t.position : f == CancelProperty ? t.forward : t.right;
    /// <summary>
    /// Returns the character's look direction and ignores f.
    /// </summary>
    internal static Vector3 SetParams(Character character, Client f) => character.GetLookDir();
}
internal sealed class ClientParams
{
    internal static ClientParams EnableGlobal;
}
internal sealed class Code
{
    internal static Code SelectProperty;
}
internal sealed class CodeParams
{
    internal static CodeParams CancelGlobal;
}
internal sealed class Collection
{
    internal static Collection ViewProperty;
    internal static Collection WriteProperty;
    /// <summary>
    /// Creates both selectors; only ViewProperty is tested below.
    /// </summary>
    static Collection() { ViewProperty = new Collection(); WriteProperty = new Collection(); }
    /// <summary>
    /// ViewProperty returns (0,0,0); WriteProperty or any other value returns (0,1,0).
    /// </summary>
    internal static Vector3 SetParams(Collection f) => f == ViewProperty ? Vector3.zero : Vector3.up;
}
internal sealed class CollectionParams
{
    internal static CollectionParams AwakeGlobal;
}
internal sealed class Comparator
{
    internal static Comparator PushParams;
}
internal sealed class ComparatorParams
{
    internal static ComparatorParams ResetSingleton;
}
internal sealed class Composer
{
    internal static Composer InsertParams;
    internal static Composer ValidateParams;
}
internal sealed class ComposerParams
{
    internal static ComposerParams RevertSingleton;
    internal static ComposerParams MoveGlobal;
}
internal sealed class Config
{
    internal static Config MoveProperty;
    internal static Config CustomizeProperty;
    /// <summary>
    /// Returns the GameObject the component is attached to.
    /// </summary>
    internal static GameObject SetParams(Component component, Config f) => component.gameObject;
}
internal sealed class ConfigParams
{
    internal static ConfigParams RemoveGlobal;
}
internal sealed class Configuration
{
    internal static Configuration RemoveParams;
    internal static Configuration RestartIndexer;
    /// <summary>
    /// Forwards to ZRoutedRpc.InvokeRoutedRPC with the target, method name and argument array in
    /// that order.
    /// </summary>
    internal static void SetParams(ZRoutedRpc rpc, long target, string method, object[] parameters, Configuration f) => rpc.InvokeRoutedRPC(target, method, parameters);
}
internal sealed class ConfigurationParams
{
    internal static ConfigurationParams CalcSingleton;
    internal static ConfigurationParams StartSingleton;
    /// <summary>
    /// Stores an int under key in the ZDO; the int overload of Set is chosen by the argument types.
    /// </summary>
    internal static void SetParams(ZDO zdo, string key, int value, ConfigurationParams f) => zdo.Set(key, value);
    /// <summary>
    /// Removes amount items with the given name from the inventory.
    /// </summary>
    internal static void SetParams(Inventory inventory, string name, int amount, ConfigurationParams f) => inventory.RemoveItem(name, amount);
}
internal sealed class Connection
{
    internal static Connection ReadIndexer;
    internal static Connection PostIndexer;
    /// <summary>
    /// Creates both selectors; only PostIndexer is tested below.
    /// </summary>
    static Connection() { ReadIndexer = new Connection(); PostIndexer = new Connection(); }
    /// <summary>
    /// PostIndexer calls GetGroundHeight; ReadIndexer or any other value calls GetSolidHeight, each
    /// at point p.
    /// </summary>
    internal static float SetParams(ZoneSystem zone, Vector3 p, Connection f) => f == PostIndexer ? zone.GetGroundHeight(p) : zone.GetSolidHeight(p);
}
internal sealed class ConnectionParams
{
    internal static ConnectionParams LogoutSystem;
}
internal sealed class Consumer
{
    internal static Consumer MapParams;
}
internal sealed class ConsumerParams
{
    internal static ConsumerParams CreateIndexer;
}
internal sealed class Container
{
    internal static Container RunParams;
}
internal sealed class ContainerParams
{
    internal static ContainerParams ForgotIndexer;
    internal static ContainerParams ReflectSingleton;
    /// <summary>
    /// Looks up a method through Harmony's AccessTools.Method. The parameter types and generic
    /// arguments narrow which method is chosen.
    /// </summary>
    internal static MethodInfo SetParams(Type type, string name, Type[] parameters, Type[] generics, ContainerParams f) => AccessTools.Method(type, name, parameters, generics);
}
internal sealed class Context
{
    internal static Context ExcludeProperty;
    /// <summary>
    /// Uses UnityEngine.Object's implicit bool conversion, which is false for a null reference and
    /// for an object that has been destroyed.
    /// </summary>
    internal static bool SetParams(UnityEngine.Object o, Context f) => o;
}
internal sealed class ContextParams
{
    internal static ContextParams PrepareGlobal;
}
internal sealed class Creator
{
    internal static Creator InstantiateProperty;
    internal static Creator CalculateIndexer;
    internal static Creator CustomizeIndexer;
    internal static Creator ResolveIndexer;
    /// <summary>
    /// Creates three of the four selectors. Only CustomizeIndexer changes the result below.
    /// </summary>
    static Creator() { CalculateIndexer = new Creator(); CustomizeIndexer = new Creator(); ResolveIndexer = new Creator(); }
    /// <summary>
    /// CustomizeIndexer returns maximum health; CalculateIndexer, ResolveIndexer or null returns
    /// current health.
    /// </summary>
    internal static float SetParams(Character character, Creator f) => f == CustomizeIndexer ? character.GetMaxHealth() : character.GetHealth();
    /// <summary>
    /// Returns the total damage the hit carries.
    /// </summary>
    internal static float SetParams(HitData hit, Creator f) => hit.GetTotalDamage();
}
internal sealed class CreatorParams
{
    internal static CreatorParams DefineGlobal;
}
internal sealed class Customer
{
    internal static Customer ConnectParams;
}
internal sealed class CustomerParams
{
    internal static CustomerParams SetupSingleton;
}
internal sealed class Database
{
    internal static Database PatchParams;
}
internal sealed class DatabaseParams
{
    internal static DatabaseParams PushSingleton;
}
internal sealed class DecoratorParams
{
    internal static DecoratorParams SortIndexer;
    /// <summary>
    /// Heals the character by hp; showText is passed straight to Character.Heal.
    /// </summary>
    internal static void SetParams(Character character, float hp, bool showText, DecoratorParams f) => character.Heal(hp, showText);
}
internal sealed class DecoratorProperty
{
    internal static DecoratorProperty OrderSystem;
}
internal sealed class Definition
{
    internal static Definition NewParams;
    internal static Definition StartParams;
    internal static Definition PrintParams;
    internal static Definition RunProperty;
    /// <summary>
    /// Polls the game's input layer for the named button.
    /// </summary>
    internal static bool SetParams(string button, Definition f) => ZInput.GetButton(button);
}
internal sealed class DefinitionParams
{
    internal static DefinitionParams ListSingleton;
}
internal sealed class Descriptor
{
    internal static Descriptor RestartParams;
    internal static Descriptor VisitParams;
}
internal sealed class DescriptorParams
{
    internal static DescriptorParams CallSingleton;
}
internal sealed class DicParams
{
    internal static DicParams RemoveIndexer;
    /// <summary>
    /// Translates text through the given Localization instance.
    /// </summary>
    internal static string SetParams(Localization localization, string text, DicParams f) => localization.Localize(text);
}
internal sealed class DicProperty
{
    internal static DicProperty RunSystem;
}
internal sealed class Dispatcher
{
    internal static Dispatcher PublishParams;
    internal static Dispatcher PostParams;
    internal static Dispatcher CalcIndexer;
    internal static Dispatcher CheckIndexer;
    internal static Dispatcher PostSingleton;
    internal static Dispatcher OrderSingleton;
    internal static Dispatcher CompareSingleton;
    internal static Dispatcher VisitSingleton;
    /// <summary>
    /// Renames the status effect's object by setting its name property.
    /// </summary>
    internal static void SetParams(StatusEffect se, string name, Dispatcher f) => se.name = name;
    /// <summary>
    /// Fires the named trigger on the synced animator.
    /// </summary>
    internal static void SetParams(ZSyncAnimation zanim, string name, Dispatcher f) => zanim.SetTrigger(name);
    /// <summary>
    /// Replaces the UI text's contents.
    /// </summary>
    internal static void SetParams(UnityEngine.UI.Text text, string value, Dispatcher f) => text.text = value;
}
internal sealed class DispatcherParams
{
    internal static DispatcherParams ValidateIndexer;
    /// <summary>
    /// Sets an animator float parameter identified by its hash, not by its name.
    /// </summary>
    internal static void SetParams(ZSyncAnimation zanim, int hash, float value, DispatcherParams f) => zanim.SetFloat(hash, value);
}
internal sealed class DispatcherProperty
{
    internal static DispatcherProperty PatchSystem;
}
internal sealed class Error
{
    internal static Error CompareProperty;
    /// <summary>
    /// Sets an animator bool parameter identified by its hash.
    /// </summary>
    internal static void SetParams(ZSyncAnimation zanim, int hash, bool value, Error f) => zanim.SetBool(hash, value);
}
internal sealed class ErrorParams
{
    internal static ErrorParams CustomizeGlobal;
    internal static ErrorParams CollectGlobal;
}
internal sealed class Event
{
    internal static Event CreateParams;
}
internal sealed class EventParams
{
    internal static EventParams LogoutGlobal;
}
/// <summary>
/// Code in the global namespace that writes Exception gets this class. System.Exception has to be
/// written in full there, because global namespace members win over using directives.
/// </summary>
internal sealed class Exception
{
    internal static Exception AssetParams;
    internal static Exception CheckParams;
    internal static Exception VerifyProperty;
    internal static Exception UpdateIndexer;
    internal static Exception PatchIndexer;
    internal static Exception WriteIndexer;
    internal static Exception FindSingleton;
    /// <summary>
    /// Scales the hit's damage by multiplier through HitData.ApplyModifier.
    /// </summary>
    internal static void SetParams(HitData hit, float multiplier, Exception f) => hit.ApplyModifier(multiplier);
    /// <summary>
    /// Sets the animator's playback speed multiplier.
    /// </summary>
    internal static void SetParams(Animator animator, float speed, Exception f) => animator.speed = speed;
    /// <summary>
    /// Sets the character's health directly to the given value.
    /// </summary>
    internal static void SetParams(Character character, float health, Exception f) => character.SetHealth(health);
}
internal sealed class ExceptionParams
{
    internal static ExceptionParams MapGlobal;
}
internal sealed class Exporter
{
    internal static Exporter DefineParams;
    internal static Exporter FindSystem;
}
internal sealed class ExporterParams
{
    internal static ExporterParams EnableSingleton;
}
internal sealed class Expression
{
    internal static Expression ExcludeIndexer;
    /// <summary>
    /// Returns the game's ZoneSystem.instance singleton.
    /// </summary>
    internal static ZoneSystem SetParams(Expression f) => ZoneSystem.instance;
}
internal sealed class ExpressionParams
{
    internal static ExpressionParams PopSystem;
}
internal sealed class Facade
{
    internal static Facade IncludeParams;
}
internal sealed class FacadeParams
{
    internal static FacadeParams InitSingleton;
}
internal sealed class Factory
{
    internal static Factory InvokeParams;
}
internal sealed class FactoryParams
{
    internal static FactoryParams PrintSingleton;
}
internal sealed class Field
{
    internal static Field MoveParams;
    internal static Field UpdateSingleton;
    internal static Field SetSingleton;
}
internal sealed class FieldParams
{
    internal static FieldParams StartIndexer;
}
internal sealed class FieldProperty
{
    internal static FieldProperty RestartSystem;
    /// <summary>
    /// Builds a delegate of type for a static method. Delegate.CreateDelegate throws
    /// ArgumentException when the method's signature cannot be bound to that delegate type.
    /// </summary>
    internal static Delegate SetParams(Type type, MethodInfo method, FieldProperty f) => Delegate.CreateDelegate(type, method);
}
internal sealed class Filter
{
    internal static Filter CollectProperty;
    /// <summary>
    /// Sets the world rotation, which also turns every child transform.
    /// </summary>
    internal static void SetParams(Transform t, Quaternion rotation, Filter f) => t.rotation = rotation;
}
internal sealed class FilterParams
{
    internal static FilterParams CountGlobal;
}
internal sealed class Getter
{
    internal static Getter PopParams;
}
internal sealed class GetterParams
{
    internal static GetterParams FlushIndexer;
    internal static GetterParams InvokeIndexer;
    /// <summary>
    /// Sets an animator bool parameter found by its name.
    /// </summary>
    internal static void SetParams(Animator animator, string name, bool value, GetterParams f) => animator.SetBool(name, value);
    /// <summary>
    /// Stores a bool under key in the ZDO.
    /// </summary>
    internal static void SetParams(ZDO zdo, string key, bool value, GetterParams f) => zdo.Set(key, value);
}
internal sealed class GetterProperty
{
    internal static GetterProperty IncludeSystem;
    /// <summary>
    /// Resolves a metadata token to a Type within module.
    /// </summary>
    internal static Type SetParams(Module module, int token, GetterProperty f) => module.ResolveType(token);
}
internal sealed class GlobalParams
{
    internal static GlobalParams VisitIndexer;
    internal static GlobalParams ComputeSingleton;
    /// <summary>
    /// Unity's Destroy runs after the current Update loop, so go stays usable for the rest of this
    /// frame's code.
    /// </summary>
    internal static void SetParams(GameObject go, GlobalParams f) => UnityEngine.Object.Destroy(go);
}
internal sealed class GlobalProperty
{
    internal static GlobalProperty RemoveSystem;
}
internal sealed class HelperParams
{
    internal static HelperParams DefineIndexer;
    /// <summary>
    /// Returns the world rotation of the transform.
    /// </summary>
    internal static Quaternion SetParams(Transform t, HelperParams f) => t.rotation;
}
internal sealed class HelperProperty
{
    internal static HelperProperty CallSystem;
}
internal sealed class Identifier
{
    internal static Identifier FillProperty;
}
internal sealed class IdentifierParams
{
    internal static IdentifierParams CheckGlobal;
}
internal sealed class Importer
{
    internal static Importer TestParams;
    /// <summary>
    /// Sets the tint colour of a UI graphic.
    /// </summary>
    internal static void SetParams(UnityEngine.UI.Graphic graphic, Color color, Importer f) => graphic.color = color;
}
internal sealed class ImporterParams
{
    internal static ImporterParams ChangeIndexer;
    /// <summary>
    /// Reads the animator's current controller; pairs with Product.SetParams, which writes it.
    /// </summary>
    internal static RuntimeAnimatorController SetParams(Animator animator, ImporterParams f) => animator.runtimeAnimatorController;
}
internal sealed class ImporterProperty
{
    internal static ImporterProperty AddSystem;
}
internal sealed class IndexerParams
{
    internal static IndexerParams ResetIndexer;
}
internal sealed class IndexerProperty
{
    internal static IndexerProperty InitSystem;
}
internal sealed class Info
{
    internal static Info StartProperty;
    internal static Info ResolveProperty;
    /// <summary>
    /// Creates both selectors; only ResolveProperty is tested below.
    /// </summary>
    static Info() { StartProperty = new Info(); ResolveProperty = new Info(); }
    /// <summary>
    /// ResolveProperty adds the vectors; any other value subtracts b from a. Example a = (3,0,0), b
    /// = (1,0,0): (4,0,0) versus (2,0,0).
    /// </summary>
    internal static Vector3 SetParams(Vector3 a, Vector3 b, Info f) => f == ResolveProperty ? a + b : a - b;
}
internal sealed class InfoParams
{
    internal static InfoParams ValidateGlobal;
}
internal sealed class Initializer
{
    internal static Initializer ManageParams;
}
internal sealed class InitializerParams
{
    internal static InitializerParams ResolveSingleton;
    /// <summary>
    /// Returns a synchronized wrapper around settings from SettingsBase.Synchronized.
    /// </summary>
    internal static System.Configuration.SettingsBase SetParams(System.Configuration.SettingsBase settings, InitializerParams f) => System.Configuration.SettingsBase.Synchronized(settings);
}
internal sealed class Instance
{
    internal static Instance LoginParams;
    /// <summary>
    /// Joins the three strings; string.Concat treats a null argument as empty.
    /// </summary>
    internal static string SetParams(string a, string b, string c, Instance f) => string.Concat(a, b, c);
}
internal sealed class InstanceParams
{
    internal static InstanceParams RegisterSingleton;
}
internal sealed class Interceptor
{
    internal static Interceptor ComputeParams;
}
internal sealed class InterceptorParams
{
    internal static InterceptorParams ListIndexer;
    /// <summary>
    /// Rotates v by rotation. Only Quaternion * Vector3 is defined, so the operand order cannot be
    /// swapped.
    /// </summary>
    internal static Vector3 SetParams(Quaternion rotation, Vector3 v, InterceptorParams f) => rotation * v;
}
internal sealed class InterceptorProperty
{
    internal static InterceptorProperty PushSystem;
}
internal sealed class Interpreter
{
    internal static Interpreter RateParams;
    internal static Interpreter InitParams;
    internal static Interpreter ExcludeGlobal;
    /// <summary>
    /// Appends an int to the package through the int overload of Write.
    /// </summary>
    internal static void SetParams(ZPackage pkg, int value, Interpreter f) => pkg.Write(value);
}
internal sealed class InterpreterParams
{
    internal static InterpreterParams InsertIndexer;
    /// <summary>
    /// Reads an int from the ZDO, returning defaultValue when the key is missing.
    /// </summary>
    internal static int SetParams(ZDO zdo, string key, int defaultValue, InterpreterParams f) => zdo.GetInt(key, defaultValue);
}
internal sealed class InterpreterProperty
{
    internal static InterpreterProperty ConnectSystem;
}
internal sealed class Invocation
{
    internal static Invocation PrepareProperty;
    internal static Invocation QuerySingleton;
    /// <summary>
    /// Hashes through the GetStableHashCode extension method rather than string.GetHashCode.
    /// </summary>
    internal static int SetParams(string s, Invocation f) => s.GetStableHashCode();
}
internal sealed class InvocationParams
{
    internal static InvocationParams AddGlobal;
    /// <summary>
    /// Type.GetFields() returns public fields only, both instance and static; private fields are
    /// not included.
    /// </summary>
    internal static FieldInfo[] SetParams(Type type, InvocationParams f) => type.GetFields();
}
internal sealed class Issuer
{
    internal static Issuer ManageProperty;
    /// <summary>
    /// v is taken by ref only to avoid a copy and is not changed. Unity returns the zero vector
    /// when v is too short to normalize.
    /// </summary>
    internal static Vector3 SetParams(ref Vector3 v, Issuer f) => v.normalized;
}
internal sealed class IssuerParams
{
    internal static IssuerParams ForgotGlobal;
}
internal sealed class ItemParams
{
    internal static ItemParams WriteGlobal;
}
internal sealed class Iterator
{
    internal static Iterator PrintProperty;
    internal static Iterator ChangeProperty;
    /// <summary>
    /// Creates both selectors; only ChangeProperty is tested below.
    /// </summary>
    static Iterator() { PrintProperty = new Iterator(); ChangeProperty = new Iterator(); }
    /// <summary>
    /// ChangeProperty multiplies by d; any other value divides. Example v = (4,2,0), d = 2: (8,4,0)
    /// versus (2,1,0). Dividing by d = 0 gives infinite or NaN components, following float rules.
    /// </summary>
    internal static Vector3 SetParams(Vector3 v, float d, Iterator f) => f == ChangeProperty ? v * d : v / d;
}
internal sealed class IteratorParams
{
    internal static IteratorParams InterruptGlobal;
}
internal sealed class List
{
    internal static List CountParams;
}
internal sealed class Listener
{
    internal static Listener ViewParams;
    /// <summary>
    /// Returns the game's Localization.instance singleton.
    /// </summary>
    internal static Localization SetParams(Listener f) => Localization.instance;
}
internal sealed class ListenerParams
{
    internal static ListenerParams CreateSingleton;
}
internal sealed class Manager
{
    internal static Manager AssetProperty;
    /// <summary>
    /// Returns the game's ObjectDB.instance singleton.
    /// </summary>
    internal static ObjectDB SetParams(Manager f) => ObjectDB.instance;
}
internal sealed class ManagerParams
{
    internal static ManagerParams RevertGlobal;
}
internal sealed class Map
{
    internal static Map LogoutProperty;
    /// <summary>
    /// Transform.Find searches direct children by name, or follows a path separated by "/". It
    /// returns null when nothing matches.
    /// </summary>
    internal static Transform SetParams(Transform t, string name, Map f) => t.Find(name);
}
internal sealed class Mapper
{
    internal static Mapper PopIndexer;
    /// <summary>
    /// Returns the character's status-effect manager.
    /// </summary>
    internal static SEMan SetParams(Character character, Mapper f) => character.GetSEMan();
}
internal sealed class MapperParams
{
    internal static MapperParams UpdateSystem;
}
internal sealed class Mapping
{
    internal static Mapping RunIndexer;
}
internal sealed class MappingParams
{
    internal static MappingParams ComputeSystem;
}
internal sealed class Merchant
{
    internal static Merchant MapProperty;
}
internal sealed class MerchantParams
{
    internal static MerchantParams VerifyGlobal;
}
internal sealed class Message
{
    internal static Message ExcludeParams;
}
internal sealed class MessageParams
{
    internal static MessageParams ManageIndexer;
}
internal sealed class MessageProperty
{
    internal static MessageProperty VisitSystem;
}
internal sealed class Method
{
    internal static Method SetupProperty;
    /// <summary>
    /// Passes the point, radius and list to Character.GetCharactersInRange, which puts the
    /// characters it finds into the list.
    /// </summary>
    internal static void SetParams(Vector3 point, float radius, List<Character> characters, Method f) => Character.GetCharactersInRange(point, radius, characters);
}
internal sealed class MethodParams
{
    internal static MethodParams GetGlobal;
}
internal sealed class Mock
{
    internal static Mock ReadParams;
    internal static Mock ExcludeSingleton;
}
internal sealed class MockParams
{
    internal static MockParams SelectIndexer;
}
internal sealed class MockProperty
{
    internal static MockProperty SetupSystem;
}
internal sealed class Model
{
    internal static Model NewProperty;
    /// <summary>
    /// Delegate.Combine returns the other delegate when one argument is null, and null when both
    /// are.
    /// </summary>
    internal static Delegate SetParams(Delegate a, Delegate b, Model f) => Delegate.Combine(a, b);
}
internal sealed class ModelParams
{
    internal static ModelParams ChangeGlobal;
}
/// <summary>
/// Code in the global namespace that writes Object gets this class, so Unity's type is written as
/// UnityEngine.Object throughout.
/// </summary>
internal sealed class Object
{
    internal static Object FillParams;
}
internal sealed class ObjectParams
{
    internal static ObjectParams TestGlobal;
    internal static ObjectParams RateGlobal;
}
internal sealed class Observer
{
    internal static Observer WriteParams;
}
internal sealed class ObserverParams
{
    internal static ObserverParams AssetSingleton;
    internal static ObserverParams SetGlobal;
    internal static ObserverParams RunGlobal;
}
internal sealed class Order
{
    internal static Order FlushProperty;
    /// <summary>
    /// Returns the game's MessageHud.instance singleton.
    /// </summary>
    internal static MessageHud SetParams(Order f) => MessageHud.instance;
}
internal sealed class Page
{
    internal static Page CompareParams;
    internal static Page CheckProperty;
    /// <summary>
    /// Looks up an item prefab by name in ObjectDB.
    /// </summary>
    internal static GameObject SetParams(ObjectDB db, string name, Page f) => db.GetItemPrefab(name);
    /// <summary>
    /// Looks up any prefab by name in ZNetScene.
    /// </summary>
    internal static GameObject SetParams(ZNetScene scene, string name, Page f) => scene.GetPrefab(name);
}
internal sealed class PageParams
{
    internal static PageParams PublishSingleton;
    /// <summary>
    /// Parses strings such as "#FF0000" or "red". color is passed by ref here but as out to Unity,
    /// so its earlier value does not matter.
    /// </summary>
    internal static bool SetParams(string html, ref Color color, PageParams f) => ColorUtility.TryParseHtmlString(html, out color);
}
internal sealed class Param
{
    internal static Param ChangeParams;
}
internal sealed class ParamParams
{
    internal static ParamParams CheckSingleton;
    internal static ParamParams ComputeGlobal;
}
internal sealed class Parameter
{
    internal static Parameter SortParams;
}
internal sealed class ParameterParams
{
    internal static ParameterParams ConnectSingleton;
}
internal sealed class ParamsParams
{
    internal static ParamsParams CompareIndexer;
    /// <summary>
    /// Formats the int through ToString, so 42 becomes "42". value is taken by ref and left
    /// unchanged.
    /// </summary>
    internal static string SetParams(ref int value, ParamsParams f) => value.ToString();
}
internal sealed class ParamsProperty
{
    internal static ParamsProperty MapSystem;
}
internal sealed class Parser
{
    internal static Parser CloneParams;
}
internal sealed class ParserParams
{
    internal static ParserParams NewSingleton;
    /// <summary>
    /// Returns the humanoid's inventory.
    /// </summary>
    internal static Inventory SetParams(Humanoid humanoid, ParserParams f) => humanoid.GetInventory();
}
internal sealed class PolicyParams
{
    internal static PolicyParams CloneIndexer;
    /// <summary>
    /// Reads a bool from the ZDO, returning defaultValue when the key is missing.
    /// </summary>
    internal static bool SetParams(ZDO zdo, string key, bool defaultValue, PolicyParams f) => zdo.GetBool(key, defaultValue);
}
internal sealed class PolicyProperty
{
    internal static PolicyProperty ConcatSystem;
}
internal sealed class Pool
{
    internal static Pool SelectParams;
}
internal sealed class PoolParams
{
    internal static PoolParams InsertSingleton;
    internal static PoolParams ReadGlobal;
}
internal sealed class Predicate
{
    internal static Predicate AwakeParams;
}
internal sealed class PredicateParams
{
    internal static PredicateParams PopGlobal;
    internal static PredicateParams PublishGlobal;
}
internal sealed class Printer
{
    internal static Printer AwakeProperty;
    /// <summary>
    /// Builds a rotation from angles in degrees. Unity applies z, then x, then y.
    /// </summary>
    internal static Quaternion SetParams(float x, float y, float z, Printer f) => Quaternion.Euler(x, y, z);
}
internal sealed class PrinterParams
{
    internal static PrinterParams FillGlobal;
}
internal sealed class Proc
{
    internal static Proc StopIndexer;
}
internal sealed class ProcParams
{
    internal static ProcParams PublishSystem;
}
internal sealed class Proccesor
{
    internal static Proccesor AddParams;
}
internal sealed class ProccesorParams
{
    internal static ProccesorParams RestartSingleton;
}
internal sealed class Process
{
    internal static Process ResetParams;
    /// <summary>
    /// Enum.GetValues throws ArgumentException when enumType is not an enum.
    /// </summary>
    internal static Array SetParams(Type enumType, Process f) => Enum.GetValues(enumType);
}
internal sealed class ProcessParams
{
    internal static ProcessParams DisableSingleton;
}
internal sealed class Producer
{
    internal static Producer QueryParams;
    internal static Producer ConcatIndexer;
    /// <summary>
    /// Returns the network id of the character's ZDO.
    /// </summary>
    internal static ZDOID SetParams(Character character, Producer f) => character.GetZDOID();
}
internal sealed class ProducerParams
{
    internal static ProducerParams RegisterIndexer;
}
internal sealed class Product
{
    internal static Product PrepareParams;
    /// <summary>
    /// Swaps the animator's controller; pairs with ImporterParams.SetParams, which reads it.
    /// </summary>
    internal static void SetParams(Animator animator, RuntimeAnimatorController controller, Product f) => animator.runtimeAnimatorController = controller;
}
internal sealed class ProductParams
{
    internal static ProductParams PopSingleton;
}
internal sealed class PropertyParams
{
    internal static PropertyParams CallIndexer;
    /// <summary>
    /// Returns the character recorded as the hit's attacker.
    /// </summary>
    internal static Character SetParams(HitData hit, PropertyParams f) => hit.GetAttacker();
}
internal sealed class PropertyProperty
{
    internal static PropertyProperty QuerySystem;
}
internal sealed class Prototype
{
    internal static Prototype SearchParams;
}
internal sealed class PrototypeParams
{
    internal static PrototypeParams DestroySingleton;
}
internal sealed class Proxy
{
    internal static Proxy ForgotParams;
}
internal sealed class ProxyParams
{
    internal static ProxyParams CalcGlobal;
    internal static ProxyParams StartGlobal;
}
internal sealed class PublisherParams
{
    internal static PublisherParams AddIndexer;
    /// <summary>
    /// The DamageTypes struct is passed by ref only to avoid copying it; the total is read without
    /// changing it.
    /// </summary>
    internal static float SetParams(ref HitData.DamageTypes damage, PublisherParams f) => damage.GetTotalDamage();
}
internal sealed class PublisherProperty
{
    internal static PublisherProperty PostSystem;
}
/// <summary>
/// Code in the global namespace that writes Queue gets this class instead of
/// System.Collections.Queue.
/// </summary>
internal sealed class Queue
{
    internal static Queue FindIndexer;
}
internal sealed class QueueParams
{
    internal static QueueParams TestSystem;
}
internal sealed class Reader
{
    internal static Reader FindParams;
    internal static Reader CallParams;
    internal static Reader ListParams;
    internal static Reader RemoveSingleton;
    internal static Reader InstantiateSingleton;
    internal static Reader VerifySingleton;
    internal static Reader StopGlobal;
    internal static Reader InstantiateGlobal;
    internal static Reader CompareSystem;
    /// <summary>
    /// Returns the object's name property.
    /// </summary>
    internal static string SetParams(UnityEngine.Object o, Reader f) => o.name;
}
internal sealed class ReaderParams
{
    internal static ReaderParams CancelIndexer;
}
internal sealed class Record
{
    internal static Record SetProperty;
}
internal sealed class RecordParams
{
    internal static RecordParams InitGlobal;
}
internal sealed class Ref
{
    internal static Ref RegisterProperty;
    /// <summary>
    /// Straight-line distance between the two points.
    /// </summary>
    internal static float SetParams(Vector3 a, Vector3 b, Ref f) => Vector3.Distance(a, b);
}
internal sealed class RefParams
{
    internal static RefParams AssetGlobal;
}
internal sealed class Reg
{
    internal static Reg LogoutIndexer;
    /// <summary>
    /// Adds the named status effect; resetTime is passed straight to SEMan.AddStatusEffect.
    /// </summary>
    internal static StatusEffect SetParams(SEMan seman, string name, bool resetTime, Reg f) => seman.AddStatusEffect(name, resetTime);
}
internal sealed class RegParams
{
    internal static RegParams SetSystem;
}
internal sealed class Registry
{
    internal static Registry EnableParams;
    internal static Registry PrepareIndexer;
    /// <summary>
    /// Joins two strings; a null argument counts as empty.
    /// </summary>
    internal static string SetParams(string a, string b, Registry f) => string.Concat(a, b);
}
internal sealed class RegistryParams
{
    internal static RegistryParams GetSingleton;
}
internal sealed class Reponse
{
    internal static Reponse ListProperty;
    internal static Reponse InsertProperty;
    internal static Reponse ForgotProperty;
    internal static Reponse InterruptProperty;
    internal static Reponse ReflectIndexer;
    internal static Reponse ViewIndexer;
    internal static Reponse DefineSingleton;
    /// <summary>
    /// Creates two of the seven selectors. Only ListProperty is tested, in the Rigidbody overload.
    /// </summary>
    static Reponse() { ListProperty = new Reponse(); ReflectIndexer = new Reponse(); }
    /// <summary>
    /// Moves the transform to a world position; f is ignored.
    /// </summary>
    internal static void SetParams(Transform t, Vector3 position, Reponse f) => t.position = position;
    /// <summary>
    /// ListProperty sets linear velocity; any other selector, including ReflectIndexer or null,
    /// sets angular velocity.
    /// </summary>
    internal static void SetParams(Rigidbody body, Vector3 v, Reponse f) { if (f == ListProperty) body.velocity = v; else body.angularVelocity = v; }
    /// <summary>
    /// Staggers the character in the given direction.
    /// </summary>
    internal static void SetParams(Character character, Vector3 direction, Reponse f) => character.Stagger(direction);
}
internal sealed class ReponseParams
{
    internal static ReponseParams CreateGlobal;
}
internal sealed class Repository
{
    internal static Repository SortProperty;
    /// <summary>
    /// Destroys go through the scene's own Destroy method, not UnityEngine.Object.Destroy.
    /// </summary>
    internal static void SetParams(ZNetScene scene, GameObject go, Repository f) => scene.Destroy(go);
}
internal sealed class RepositoryParams
{
    internal static RepositoryParams NewGlobal;
}
internal sealed class Request
{
    internal static Request ResetProperty;
}
internal sealed class RequestParams
{
    internal static RequestParams DeleteGlobal;
    internal static RequestParams FlushGlobal;
    internal static RequestParams ListGlobal;
}
internal sealed class Resolver
{
    internal static Resolver CustomizeParams;
}
internal sealed class ResolverParams
{
    internal static ResolverParams AddSingleton;
}
internal sealed class Role
{
    internal static Role ConnectProperty;
    /// <summary>
    /// Applies the hit to the character through Character.Damage.
    /// </summary>
    internal static void SetParams(Character character, HitData hit, Role f) => character.Damage(hit);
}
internal sealed class RoleParams
{
    internal static RoleParams ReflectGlobal;
}
internal sealed class Rule
{
    internal static Rule DefineProperty;
}
internal sealed class RuleParams
{
    internal static RuleParams SelectGlobal;
}
internal sealed class Rules
{
    internal static Rules GetParams;
}
internal sealed class RulesParams
{
    internal static RulesParams SearchSingleton;
    /// <summary>
    /// Replaces the sprite shown by a UI image.
    /// </summary>
    internal static void SetParams(UnityEngine.UI.Image image, Sprite sprite, RulesParams f) => image.sprite = sprite;
}
internal sealed class Schema
{
    internal static Schema LoginProperty;
    internal static Schema CountProperty;
    internal static Schema SetIndexer;
    /// <summary>
    /// Creates two of the three selectors. CountProperty stays null and takes the same branch as
    /// SetIndexer.
    /// </summary>
    static Schema() { LoginProperty = new Schema(); SetIndexer = new Schema(); }
    /// <summary>
    /// LoginProperty returns Time.deltaTime; any other value returns Time.fixedDeltaTime, the
    /// physics step.
    /// </summary>
    internal static float SetParams(Schema f) => f == LoginProperty ? Time.deltaTime : Time.fixedDeltaTime;
}
internal sealed class SchemaParams
{
    internal static SchemaParams RegisterGlobal;
}
internal sealed class Serializer
{
    internal static Serializer ReadProperty;
}
internal sealed class SerializerParams
{
    internal static SerializerParams PostGlobal;
}
internal sealed class Server
{
    internal static Server InvokeProperty;
    /// <summary>
    /// Builds a mask with one bit per named layer and skips names that match no layer. Example:
    /// layers 8 and 9 give 256 + 512 = 768.
    /// </summary>
    internal static int SetParams(string[] layerNames, Server f) => LayerMask.GetMask(layerNames);
}
internal sealed class ServerParams
{
    internal static ServerParams InsertGlobal;
}
internal sealed class Service
{
    internal static Service ConcatParams;
    /// <summary>
    /// Converts a runtime type handle back into its Type.
    /// </summary>
    internal static Type SetParams(RuntimeTypeHandle handle, Service f) => Type.GetTypeFromHandle(handle);
}
internal sealed class ServiceParams
{
    internal static ServiceParams MapSingleton;
}
internal sealed class Setter
{
    internal static Setter FindProperty;
}
internal sealed class SetterParams
{
    internal static SetterParams IncludeGlobal;
}
internal sealed class SingletonParams
{
    internal static SingletonParams VerifyIndexer;
}
internal sealed class SingletonProperty
{
    internal static SingletonProperty StopSystem;
}
internal sealed class Specification
{
    internal static Specification DisableParams;
    internal static Specification InstantiateIndexer;
    /// <summary>
    /// Appends a ZDOID to the package.
    /// </summary>
    internal static void SetParams(ZPackage pkg, ZDOID id, Specification f) => pkg.Write(id);
}
internal sealed class SpecificationParams
{
    internal static SpecificationParams InterruptIndexer;
}
internal sealed class State
{
    internal static State VerifyParams;
}
internal sealed class StateParams
{
    internal static StateParams CalculateSingleton;
    internal static StateParams LoginSingleton;
}
internal sealed class Status
{
    internal static Status DestroyParams;
}
internal sealed class StatusParams
{
    internal static StatusParams InvokeSingleton;
    /// <summary>
    /// Counts the items with the given name in the inventory.
    /// </summary>
    internal static int SetParams(Inventory inventory, string name, StatusParams f) => inventory.CountItems(name);
}
internal sealed class Strategy
{
    internal static Strategy QueryProperty;
    /// <summary>
    /// Returns the game's GameCamera.instance singleton.
    /// </summary>
    internal static GameCamera SetParams(Strategy f) => GameCamera.instance;
}
internal sealed class StrategyParams
{
    internal static StrategyParams RestartGlobal;
    internal static StrategyParams VisitGlobal;
    internal static StrategyParams ConnectGlobal;
    internal static StrategyParams SortGlobal;
    internal static StrategyParams SearchGlobal;
}
internal sealed class Struct
{
    internal static Struct OrderParams;
    internal static Struct RegisterParams;
    internal static Struct ComputeProperty;
    internal static Struct IncludeProperty;
    internal static Struct PushProperty;
    internal static Struct AddProperty;
    internal static Struct EnableProperty;
    internal static Struct CloneProperty;
    internal static Struct ComputeIndexer;
    internal static Struct DisableIndexer;
    internal static Struct CountIndexer;
    internal static Struct AwakeIndexer;
    internal static Struct ReadSingleton;
    internal static Struct ManageSingleton;
    internal static Struct ChangeSingleton;
    internal static Struct ValidateSingleton;
    internal static Struct ForgotSingleton;
    internal static Struct CancelSingleton;
    internal static Struct CountSingleton;
    internal static Struct CallGlobal;
    /// <summary>
    /// Creates three of the twenty selectors. The other seventeen start as null and reach the last
    /// branch in the Character overload.
    /// </summary>
    static Struct() { ComputeIndexer = new Struct(); IncludeProperty = new Struct(); CloneProperty = new Struct(); }
    /// <summary>
    /// ComputeIndexer tests IsDead and IncludeProperty tests InAttack. CloneProperty, or any other
    /// value including null, tests IsTeleporting.
    /// </summary>
    internal static bool SetParams(Character character, Struct f) => f == ComputeIndexer ? character.IsDead() : f == IncludeProperty ? character.InAttack() : character.IsTeleporting();
    /// <summary>
    /// True when this client owns the networked object.
    /// </summary>
    internal static bool SetParams(ZNetView view, Struct f) => view.IsOwner();
    /// <summary>
    /// Type.IsClass is false for value types and interfaces and true for classes, delegates
    /// included.
    /// </summary>
    internal static bool SetParams(Type type, Struct f) => type.IsClass;
}
internal sealed class StructParams
{
    internal static StructParams LogoutSingleton;
    internal static StructParams MoveSingleton;
    internal static StructParams CloneSingleton;
}
internal sealed class Stub
{
    internal static Stub ReflectProperty;
    /// <summary>
    /// Returns the collider the ray hit; hit is passed by ref only to avoid copying the struct.
    /// </summary>
    internal static Collider SetParams(ref RaycastHit hit, Stub f) => hit.collider;
}
internal sealed class StubParams
{
    internal static StubParams PrintGlobal;
}
internal sealed class SystemParams
{
    internal static SystemParams PushIndexer;
    /// <summary>
    /// Returns the item's block power for the given skill factor.
    /// </summary>
    internal static float SetParams(ItemDrop.ItemData item, float skillFactor, SystemParams f) => item.GetBlockPower(skillFactor);
}
internal sealed class SystemProperty
{
    internal static SystemProperty PrepareSystem;
}
internal sealed class Tag
{
    internal static Tag RateIndexer;
    /// <summary>
    /// Fills results with at most results.Length colliders and returns how many it wrote. Overlaps
    /// beyond the array's length are dropped.
    /// </summary>
    internal static int SetParams(Vector3 position, float radius, Collider[] results, int layerMask, Tag f) => Physics.OverlapSphereNonAlloc(position, radius, results, layerMask);
}
internal sealed class TagParams
{
    internal static TagParams ExcludeSystem;
}
/// <summary>
/// Code in the global namespace that writes Task gets this class instead of the task type from
/// System.Threading.Tasks.
/// </summary>
internal sealed class Task
{
    internal static Task SetupParams;
}
internal sealed class TaskParams
{
    internal static TaskParams ConcatSingleton;
}
internal sealed class Template
{
    internal static Template RevertProperty;
    internal static Template SetupIndexer;
    /// <summary>
    /// Creates both selectors; only RevertProperty is tested below.
    /// </summary>
    static Template() { RevertProperty = new Template(); SetupIndexer = new Template(); }
    /// <summary>
    /// RevertProperty tests a == b, which for strings compares contents ordinally; any other value
    /// tests a != b.
    /// </summary>
    internal static bool SetParams(string a, string b, Template f) => f == RevertProperty ? a == b : a != b;
}
internal sealed class TemplateParams
{
    internal static TemplateParams CalcSystem;
}
internal sealed class Test
{
    internal static Test CallProperty;
    internal static Test ConcatProperty;
    /// <summary>
    /// The ?. operator returns null when animator is null instead of throwing. It checks the C#
    /// reference, not Unity's destroyed-object equality.
    /// </summary>
    internal static AnimatorClipInfo[] SetParams(Animator animator, int layer, Test f) => animator?.GetCurrentAnimatorClipInfo(layer);
}
internal sealed class Tests
{
    internal static Tests InitIndexer;
}
internal sealed class TestsParams
{
    internal static TestsParams RateSystem;
}
/// <summary>
/// Code in the global namespace that writes Thread gets this class, not System.Threading.Thread.
/// </summary>
internal sealed class Thread
{
    internal static Thread ReflectParams;
}
internal sealed class ThreadParams
{
    internal static ThreadParams FlushSingleton;
}
internal sealed class TokenParams
{
    internal static TokenParams PrepareSingleton;
}
internal sealed class Tokenizer
{
    internal static Tokenizer TestProperty;
    internal static Tokenizer RateProperty;
    /// <summary>
    /// Input.GetKey is true on every frame while the key is held down.
    /// </summary>
    internal static bool SetParams(KeyCode key, Tokenizer f) => Input.GetKey(key);
}
internal sealed class TokenizerParams
{
    internal static TokenizerParams CalculateGlobal;
    internal static TokenizerParams ResetGlobal;
}
internal sealed class Utils
{
    internal static Utils DestroyProperty;
    /// <summary>
    /// Returns the world point where the ray hit; hit is passed by ref only to avoid a copy.
    /// </summary>
    internal static Vector3 SetParams(ref RaycastHit hit, Utils f) => hit.point;
}
internal sealed class UtilsParams
{
    internal static UtilsParams ResolveGlobal;
}
internal sealed class Val
{
    internal static Val InstantiateParams;
}
internal sealed class ValParams
{
    internal static ValParams StopSingleton;
}
internal sealed class ValueParams
{
    internal static ValueParams CompareGlobal;
}
internal sealed class Visitor
{
    internal static Visitor UpdateProperty;
}
internal sealed class VisitorParams
{
    internal static VisitorParams DisableGlobal;
}
internal sealed class Watcher
{
    internal static Watcher SearchProperty;
    /// <summary>
    /// hit is passed on as out, so Unity overwrites it. The result is false when nothing in
    /// layerMask lies within maxDistance.
    /// </summary>
    internal static bool SetParams(Vector3 origin, Vector3 direction, ref RaycastHit hit, float maxDistance, int layerMask, Watcher f) => Physics.Raycast(origin, direction, out hit, maxDistance, layerMask);
}
internal sealed class WatcherParams
{
    internal static WatcherParams LoginGlobal;
}
internal sealed class Worker
{
    internal static Worker StopParams;
    /// <summary>
    /// Returns the game's ZRoutedRpc.instance singleton.
    /// </summary>
    internal static ZRoutedRpc SetParams(Worker f) => ZRoutedRpc.instance;
}
internal sealed class WorkerParams
{
    internal static WorkerParams RevertIndexer;
    internal static WorkerParams TestSingleton;
    internal static WorkerParams WriteSingleton;
    internal static WorkerParams DisableSystem;
    internal static WorkerParams ResetSystem;
    internal static WorkerParams InstantiateSystem;
    /// <summary>
    /// Returns the field's metadata token, the value that token-based lookups such as
    /// Module.ResolveType take.
    /// </summary>
    internal static int SetParams(FieldInfo field, WorkerParams f) => field.MetadataToken;
}
internal sealed class Wrapper
{
    internal static Wrapper DeleteParams;
}
internal sealed class WrapperParams
{
    internal static WrapperParams PatchSingleton;
}
internal sealed class Writer
{
    internal static Writer PublishIndexer;
    /// <summary>
    /// Returns the list from Character.GetAllCharacters, taking no arguments besides the ignored
    /// selector.
    /// </summary>
    internal static List<Character> SetParams(Writer f) => Character.GetAllCharacters();
}
internal sealed class WriterParams
{
    internal static WriterParams ReadSystem;
}
namespace RuntimeSupport
{
    /// <summary>
    /// The string decoder of the obfuscated build. Its string table is not part of this source, so
    /// every key it is asked for throws NotSupportedException naming that key.
    /// </summary>
    internal class HiddenStrings
    {
        /// <summary>
        /// The key is appended in decimal, so key 7 produces a message that begins "Hidden string
        /// 7:". The throw happens on every call.
        /// </summary>
        internal static string MoveWriter(int key) => throw new NotSupportedException("Hidden string " + key + ": the decoder's string table is not part of this source.");

        /// <summary>Sets up the string table, which is not part of this source: nothing to set up.</summary>
        internal static void CalculateWriter() { }
    }
}
/// <summary>Second name of the string decoder: it hands on to MoveWriter, whose table is not part of this source.</summary>
internal static class Manger
{
    /// <summary>
    /// Doer has no try block, so the NotSupportedException from MoveWriter reaches Doer's caller
    /// unchanged.
    /// </summary>
    internal static string Doer(int key) => RuntimeSupport.HiddenStrings.MoveWriter(key);
}
/// <summary>
/// The long-keyed string decoder of the obfuscated build. Its string table is not part of this
/// source, so every key it is asked for throws NotSupportedException naming that key.
/// </summary>
internal static class Structure
{
    /// <summary>
    /// The long key is written in decimal into the message, so key 12 produces a message that
    /// begins "Hidden string 12:".
    /// </summary>
    internal static string SetParams(long key) => throw new NotSupportedException("Hidden string " + key + ": the decoder's string table is not part of this source.");
}
