/*
 * Holds the client-mode settings for reaching a Gorilla server: an explicit server address, or the
 * autodiscovery port, target name and timing, plus the autoconnect flag, forced transports and
 * page-switching behaviours. Every constructor funnels through the parameterless one, which sets
 * the defaults, and then overrides only the values it cares about. The static Create methods reach
 * the same defaults through object initializers. The Register methods form a fluent chain that
 * fills a lazily created assembly set, which KnownAssemblies copies out as an array.
 * GetMostLikelyServerAddress decides which server to try first: the explicit address, otherwise
 * the address stored in preferences under LastConnectedServerAddressKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.Reflection;

namespace UXDivers.Gorilla
{
    /// <summary>
    /// Represents the settings to be used by Gorilla when running in Client mode
    /// </summary>
    public class Config
    {
        // Default port to use when performing AutoDiscovery
        private const int DefaultAutoDiscoveryPort = 14578;

        // Key used to store the last connected server address
        internal const string LastConnectedServerAddressKey = "GP_LastConnectedServerAddress";

        /// <summary>
        /// Network transport based on polling
        /// </summary>
        public const string Polling = "P";

        /// <summary>
        /// Network transport based on WebSockets protocol
        /// </summary>
        public const string WebSockets = "WS";

        /// <summary>
        /// Backing field for SwitchToStatusPageBehavior. No constructor or factory assigns it, so
        /// it keeps the default value of its type until the property is set.
        /// </summary>
        private SwitchStatusPageBehavior _switchStatusPageBehavior;
        /// <summary>
        /// Backing field for SwitchBackToPageBehavior. Like the field above, no constructor or
        /// factory sets it, so it holds its type's default until assigned.
        /// </summary>
        private SwitchBackToPageBehavior _switchBackToPageBehavior;
        /// <summary>
        /// Stays null until the first non-null assembly is registered. KnownAssemblies treats null
        /// as an empty set, so callers reading it never get null.
        /// </summary>
        private HashSet<Assembly> _knownAssemblies;

        /// <summary>
        /// Initializes a new Config object without autoconnect nor autodiscovery active.
        /// </summary>
        public Config()
        {
            // Every other constructor chains here first, so these are the defaults any Config
            // starts with. AutoConnect and AutoDiscovery stay false, and ServerAddress,
            // ClientKindId and AutoDiscoveryTargetServerName stay null.
            AutoDiscoveryPort = DefaultAutoDiscoveryPort;
            // When no ServerAddress is given, this lets GetMostLikelyServerAddress fall back to
            // the address stored in preferences.
            RememberLastConnectedServerAddress = true;
            // Discovery timing defaults: one probe every second and a two-second wait for
            // responses. Both can be replaced through their public setters after construction.
            DiscoveryBroadcastInterval = new TimeSpan(0, 0, 1);
            DiscoveryResponseWaitInterval = new TimeSpan(0, 0, 2);
            // On by default, so properties are checked heuristically unless the caller switches it
            // off.
            UseIsImagePropertyHeuristic = true;
        }

        /// <summary>
        /// Initializes a new Config object with autoconnect and autodiscovery enabled.
        /// Server name is mandatory when using autodiscovery to differentiate desired server.
        /// If server name is missing then an exception will be fired
        /// </summary>
        /// <param name="autoDiscoveryTargetServerName">The server name of the server to connect automatically</param>
        public Config(string autoDiscoveryTargetServerName)
            : this(DefaultAutoDiscoveryPort, autoDiscoveryTargetServerName)
        {
        }

        /// <summary>
        /// Initializes a new Config object with autoconnect and autodiscovery enabled using a custom port
        /// Server name is mandatory when using autodiscovery to differentiate desired server.
        /// If server name is missing then an exception will be fired
        /// </summary>
        /// <param name="autoDiscoveryPort">Custom port for autodiscovery</param>
        /// <param name="autoDiscoveryTargetServerName">The server name of the server to connect automatically</param>
        public Config(int autoDiscoveryPort, string autoDiscoveryTargetServerName)
            : this()
        {
            // Runs after this() has applied the defaults, so these assignments override the
            // default port and switch both autoconnect and autodiscovery on. The single-string
            // constructor reaches here carrying DefaultAutoDiscoveryPort, so new Config("name")
            // ends with port 14578, AutoConnect true and AutoDiscovery true.
            AutoDiscoveryPort = autoDiscoveryPort;
            AutoDiscoveryTargetServerName = autoDiscoveryTargetServerName;
            // Both flags are turned on together here. The port-only constructor below turns on
            // discovery alone.
            AutoConnect = true;
            AutoDiscovery = true;
        }

        /// <summary>
        /// Initializes a new Config object with autodiscovery enabled using a custom port
        /// </summary>
        /// <param name="autoDiscoveryPort">Custom port for autodiscovery</param>
        public Config(int autoDiscoveryPort)
            : this()
        {
            // Discovery without autoconnect: AutoConnect keeps its default of false, and
            // AutoDiscoveryTargetServerName stays null.
            AutoDiscoveryPort = autoDiscoveryPort;
            AutoDiscovery = true;
        }

        /// <summary>
        /// Initializes a new Config object with autoconnect and autodiscovery disabled
        /// </summary>
        /// <param name="serverAddress">Network address of the server without transport protocol</param>
        /// <param name="autoConnect">Define if the connection with Server should start on creation</param>
        public Config(Uri serverAddress, bool autoConnect = true)
            : this()
        {
            // Explicit-address mode. A non-null ServerAddress makes GetMostLikelyServerAddress
            // return it without looking at stored preferences.
            ServerAddress = serverAddress;
            // autoConnect defaults to true, so new Config(uri) ends with AutoConnect true and
            // AutoDiscovery false, while new Config(uri, false) leaves both off and only records
            // the address.
            AutoConnect = autoConnect;
            AutoDiscovery = false;
        }

        /// <summary>
        /// Creates a new Gorilla configuration (Config) object to be passed
        /// to the Gorilla SDK instance on start up.
        /// </summary>
        /// <param name="clientKindId">
        /// Kind id of the client, which should be a unique GUID generated
        /// a priori on the client and must be assigned to the Id property
        /// </param>
        public static Config Create(string clientKindId)
        {
            // The object initializer runs after the parameterless constructor, so all defaults
            // apply and only ClientKindId is added. Autoconnect and autodiscovery stay off.
            return new Config
            {
                ClientKindId = clientKindId
            };
        }

        /// <summary>
        /// Same outcome as the constructor that takes a server name, plus a ClientKindId, with the
        /// port left at DefaultAutoDiscoveryPort. The initializer can use the private setter of
        /// AutoDiscoveryTargetServerName because it runs inside the class.
        /// </summary>
        public static Config Create(string clientKindId, string autoDiscoveryTargetServerName)
        {
            return new Config
            {
                ClientKindId = clientKindId,
                AutoDiscoveryTargetServerName = autoDiscoveryTargetServerName,
                AutoConnect = true,
                AutoDiscovery = true
            };
        }

        /// <summary>
        /// Only the Create factories assign this. Every constructor leaves it null.
        /// </summary>
        public string ClientKindId { get; set; }

        /// <summary>
        /// Null by default; no constructor or factory sets this delegate or CustomPageWrapper
        /// below.
        /// </summary>
        public Func<PropertyInfo, bool> IsImagePropertyDiscriminator { get; set; }
        public Func<Page, Page> CustomPageWrapper { get; set; }
        
        /// <summary>
        /// Gets a boolean value indicating if Gorilla should run an heuristic over the data
        /// properties in each page to detect is the property is an image (usually a URL).
        /// </summary>
        /// <remarks>
        /// When this property is false, no heuristic is run over the property name
        /// to detect it is an image, so the Gorilla server must provide the type information metadata.
        /// Default is true.
        /// </remarks>
        public bool UseIsImagePropertyHeuristic { get; set; }

        /// <summary>
        /// Gets a boolean value indicating if AutoDiscovery should
        /// be started to find Gorilla servers within your LAN.
        /// </summary>
        /// <remarks>
        /// A Config instance that sets AutoDiscovery to true, should set the
        /// AutoDiscoveryTargetServerName so the App can eventually connect
        /// to the appropriate Gorilla server.
        /// </remarks>
        public bool AutoDiscovery { get; set; }

        /// <summary>
        /// Set only by the constructors, so any Config built by Create uses
        /// DefaultAutoDiscoveryPort.
        /// </summary>
        public int AutoDiscoveryPort { get; private set; }
        /// <summary>
        /// Public setters let callers change the 1-second and 2-second defaults after construction,
        /// including on instances built by Create.
        /// </summary>
        public TimeSpan DiscoveryBroadcastInterval { get; set; }
        public TimeSpan DiscoveryResponseWaitInterval { get; set; }

        /// <summary>
        /// Gets the Gorilla server name target for autodiscovery.
        /// </summary>
        /// <remarks>
        /// If the server name is set, then the App will try to connect
        /// to the given Gorilla server. Otherwise, the first Gorilla server
        /// discovered will be chosen for connection.
        /// </remarks>
        public string AutoDiscoveryTargetServerName { get; private set; }

        /// <summary>
        /// Gets the network address of the Gorilla server (running and discovered).
        /// </summary>
        public Uri ServerAddress { get; private set; }

        /// <summary>
        /// Gets a boolean value indicating if the App should connect to Gorilla
        /// as soon as the Gorilla SDK is configured and initialized.
        /// </summary>
        /// <remarks>
        /// With AutoDiscovery active, the App will broadcast a discovery
        /// probe using UDP at a given port and will wait until it receives a
        /// discovered target. Chosen server may be the one with
        /// AutoDiscoveryTargetServerName as the Server name, or the
        /// first one discovered.
        /// </remarks>
        public bool AutoConnect { get; set; }

        /// <summary>
        /// Gets a boolean value indicating if Gorilla should try to connect
        /// with the last used Gorilla server when AutoConnect is off.
        /// </summary>
        /// <remarks>
        /// This property is used only when no ServerAddress is provided.
        /// If RememberLastConnectedServerAddress is true (by default), Gorilla
        /// will try to use the last connected server address stored in the preferences.
        /// </remarks>
        public bool RememberLastConnectedServerAddress { get; set; }

        /// <summary>
        /// Gets the array of forced transports (useful for debugging)
        /// </summary>
        public string[] ForceTransports { get; set; }

        /// <summary>
        /// Gets an array with all assemblies that contain Data Types and Data Tempaltes
        /// registered so far in this instance.
        /// Starting Gorilla Server v1.2.0, this configuration is not used anymore.
        /// </summary>
        public Assembly[] KnownAssemblies
        {
            // Builds a new array on every read, so changing the returned array never changes the
            // registered set. With nothing registered it returns an empty array rather than null.
            get
            {
                if (_knownAssemblies == null)
                    return new Assembly[0];

                // Sized from the set's count, so the loop below fills every slot exactly once.
                // With three registered assemblies, i runs 0, 1 and 2 and the array has length 3.
                var result = new Assembly[_knownAssemblies.Count];

                var i = 0;
                foreach (var assembly in _knownAssemblies)
                {
                    result[i] = assembly;
                    i++;
                }

                return result;
            }
        }

        /// <summary>
        /// Plain pass-through to the backing field, with no validation on assignment.
        /// </summary>
        public SwitchStatusPageBehavior SwitchToStatusPageBehavior
        {
            get { return _switchStatusPageBehavior; }
            set { _switchStatusPageBehavior = value; }
        }

        public SwitchBackToPageBehavior SwitchBackToPageBehavior
        {
            get { return _switchBackToPageBehavior; }
            set { _switchBackToPageBehavior = value; }
        }

        /// <summary>
        /// Register the assembly with Data Types and Data Templates used for Gorilla
        /// Starting Gorilla Server v1.2.0, this configuration is not used anymore
        /// and therefore it has no effect.
        /// </summary>
        /// <param name="assembly">An assembly containing Gorilla related types</param>
        /// <returns>Instance of Gorilla.Config</returns>
        public Config RegisterAssembly(Assembly assembly)
        {
            // A null assembly is ignored and the same instance is still returned, so a fluent
            // chain keeps going.
            if (assembly == null) return this;

            // Lazy initialization
            if (_knownAssemblies == null)
                _knownAssemblies = new HashSet<Assembly>();

            // Each assembly is kept once. Registering the same assembly twice, or two types from
            // one assembly, leaves a single entry.
            if (!_knownAssemblies.Contains(assembly))
                _knownAssemblies.Add(assembly);

            // Returns the same instance so calls can be chained, as in
            // config.RegisterAssembly(a).RegisterAssembly(b).
            return this;
        }

        /// <summary>
        /// Register the assembly with Data Types and Data Templates used for Gorilla
        /// Starting Gorilla Server v1.2.0, this configuration is not used anymore
        /// and therefore it has no effect.
        /// </summary>
        /// <param name="assemblies">An array of assemblies containing Gorilla related types</param>
        /// <returns>Instance of Gorilla.Config</returns>
        public Config RegisterAssemblies(Assembly[] assemblies)
        {
            // A null array is ignored. Null elements inside a non-null array are skipped one by
            // one by RegisterAssembly.
            if (assemblies == null) return this;

            for (var i = 0; i < assemblies.Length; i++)
                RegisterAssembly(assemblies[i]);

            return this;
        }

        /// <summary>
        /// Register the assembly containing the given class as Data Types and Data Templates used for Gorilla.
        /// Starting Gorilla Server v1.2.0, this configuration is not used anymore
        /// and therefore it has no effect.
        /// </summary>
        /// <typeparam name="T">A class residing on the assembly to be added</typeparam>
        /// <returns>Instance of Gorilla.Config</returns>
        public Config RegisterAssemblyFromType<T>()
        {
            // Register the assemblies for any gorilla related type we may have as payload to the pages
            return RegisterAssembly(typeof(T).GetTypeInfo().Assembly);
        }

        /// <summary>
        /// Register the assemblies containing the given classes as Data Types and Data Templates used for Gorilla
        /// Starting Gorilla Server v1.2.0, this configuration is not used anymore
        /// and therefore it has no effect.
        /// </summary>
        /// <typeparam name="T1">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T2">A class residing on an assembly to be added</typeparam>
        /// <returns>Instance of Gorilla.Config</returns>
        public Config RegisterAssembliesFromTypes<T1, T2>()
        {
            // Each generic overload collects the assemblies of its type arguments and passes them
            // to RegisterAssemblies, so types that share an assembly collapse to one entry. For
            // example, RegisterAssembliesFromTypes<A, B>() with A and B in the same assembly adds
            // one assembly.
            return RegisterAssemblies(new Assembly[] {
                    typeof(T1).GetTypeInfo().Assembly,
                    typeof(T2).GetTypeInfo().Assembly
                });
        }

        /// <summary>
        /// Register the assemblies containing the given classes as Data Types and Data Templates used for Gorilla
        /// Starting Gorilla Server v1.2.0, this configuration is not used anymore
        /// and therefore it has no effect.
        /// </summary>
        /// <typeparam name="T1">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T2">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T3">A class residing on an assembly to be added</typeparam>
        /// <returns>Instance of Gorilla.Config</returns>
        public Config RegisterAssembliesFromTypes<T1, T2, T3>()
        {
            // Same pattern as the two-type overload; duplicate assemblies among the type arguments
            // collapse in the set.
            return RegisterAssemblies(new Assembly[] {
                    typeof(T1).GetTypeInfo().Assembly,
                    typeof(T2).GetTypeInfo().Assembly,
                    typeof(T3).GetTypeInfo().Assembly
                });
        }

        /// <summary>
        /// Register the assemblies containing the given classes as Data Types and Data Templates used for Gorilla
        /// Starting Gorilla Server v1.2.0, this configuration is not used anymore
        /// and therefore it has no effect.
        /// </summary>
        /// <typeparam name="T1">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T2">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T3">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T4">A class residing on an assembly to be added</typeparam>
        /// <returns>Instance of Gorilla.Config</returns>
        public Config RegisterAssembliesFromTypes<T1, T2, T3, T4>()
        {
            return RegisterAssemblies(new Assembly[] {
                    typeof(T1).GetTypeInfo().Assembly,
                    typeof(T2).GetTypeInfo().Assembly,
                    typeof(T3).GetTypeInfo().Assembly,
                    typeof(T4).GetTypeInfo().Assembly
                });
        }

        /// <summary>
        /// Register the assemblies containing the given classes as Data Types and Data Templates used for Gorilla
        /// Starting Gorilla Server v1.2.0, this configuration is not used anymore
        /// and therefore it has no effect.
        /// </summary>
        /// <typeparam name="T1">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T2">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T3">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T4">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T5">A class residing on an assembly to be added</typeparam>
        /// <returns>Instance of Gorilla.Config</returns>
        public Config RegisterAssembliesFromTypes<T1, T2, T3, T4, T5>()
        {
            return RegisterAssemblies(new Assembly[] {
                    typeof(T1).GetTypeInfo().Assembly,
                    typeof(T2).GetTypeInfo().Assembly,
                    typeof(T3).GetTypeInfo().Assembly,
                    typeof(T4).GetTypeInfo().Assembly,
                    typeof(T5).GetTypeInfo().Assembly
                });
        }

        /// <summary>
        /// Register the assemblies containing the given classes as Data Types and Data Templates used for Gorilla
        /// Starting Gorilla Server v1.2.0, this configuration is not used anymore
        /// and therefore it has no effect.
        /// </summary>
        /// <typeparam name="T1">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T2">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T3">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T4">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T5">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T6">A class residing on an assembly to be added</typeparam>
        /// <returns>Instance of Gorilla.Config</returns>
        public Config RegisterAssembliesFromTypes<T1, T2, T3, T4, T5, T6>()
        {
            return RegisterAssemblies(new Assembly[] {
                    typeof(T1).GetTypeInfo().Assembly,
                    typeof(T2).GetTypeInfo().Assembly,
                    typeof(T3).GetTypeInfo().Assembly,
                    typeof(T4).GetTypeInfo().Assembly,
                    typeof(T5).GetTypeInfo().Assembly,
                    typeof(T6).GetTypeInfo().Assembly
                });
        }

        /// <summary>
        /// Register the assemblies containing the given classes as Data Types and Data Templates used for Gorilla
        /// Starting Gorilla Server v1.2.0, this configuration is not used anymore
        /// and therefore it has no effect.
        /// </summary>
        /// <typeparam name="T1">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T2">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T3">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T4">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T5">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T6">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T7">A class residing on an assembly to be added</typeparam>
        /// <returns>Instance of Gorilla.Config</returns>
        public Config RegisterAssembliesFromTypes<T1, T2, T3, T4, T5, T6, T7>()
        {
            return RegisterAssemblies(new Assembly[] {
                    typeof(T1).GetTypeInfo().Assembly,
                    typeof(T2).GetTypeInfo().Assembly,
                    typeof(T3).GetTypeInfo().Assembly,
                    typeof(T4).GetTypeInfo().Assembly,
                    typeof(T5).GetTypeInfo().Assembly,
                    typeof(T6).GetTypeInfo().Assembly,
                    typeof(T7).GetTypeInfo().Assembly
                });
        }

        /// <summary>
        /// Register the assemblies containing the given classes as Data Types and Data Templates used for Gorilla
        /// Starting Gorilla Server v1.2.0, this configuration is not used anymore
        /// and therefore it has no effect.
        /// </summary>
        /// <typeparam name="T1">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T2">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T3">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T4">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T5">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T6">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T7">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T8">A class residing on an assembly to be added</typeparam>
        /// <returns>Instance of Gorilla.Config</returns>
        public Config RegisterAssembliesFromTypes<T1, T2, T3, T4, T5, T6, T7, T8>()
        {
            return RegisterAssemblies(new Assembly[] {
                    typeof(T1).GetTypeInfo().Assembly,
                    typeof(T2).GetTypeInfo().Assembly,
                    typeof(T3).GetTypeInfo().Assembly,
                    typeof(T4).GetTypeInfo().Assembly,
                    typeof(T5).GetTypeInfo().Assembly,
                    typeof(T6).GetTypeInfo().Assembly,
                    typeof(T7).GetTypeInfo().Assembly,
                    typeof(T8).GetTypeInfo().Assembly
                });
        }

        /// <summary>
        /// Register the assemblies containing the given classes as Data Types and Data Templates used for Gorilla
        /// Starting Gorilla Server v1.2.0, this configuration is not used anymore
        /// and therefore it has no effect.
        /// </summary>
        /// <typeparam name="T1">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T2">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T3">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T4">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T5">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T6">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T7">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T8">A class residing on an assembly to be added</typeparam>
        /// <typeparam name="T9">A class residing on an assembly to be added</typeparam>
        /// <returns>Instance of Gorilla.Config</returns>
        public Config RegisterAssembliesFromTypes<T1, T2, T3, T4, T5, T6, T7, T8, T9>()
        {
            return RegisterAssemblies(new Assembly[] {
                    typeof(T1).GetTypeInfo().Assembly,
                    typeof(T2).GetTypeInfo().Assembly,
                    typeof(T3).GetTypeInfo().Assembly,
                    typeof(T4).GetTypeInfo().Assembly,
                    typeof(T5).GetTypeInfo().Assembly,
                    typeof(T6).GetTypeInfo().Assembly,
                    typeof(T7).GetTypeInfo().Assembly,
                    typeof(T8).GetTypeInfo().Assembly,
                    typeof(T9).GetTypeInfo().Assembly
                });
        }

        /// <summary>
        /// Decides which address to try first, without any network activity.
        /// </summary>
        internal Uri GetMostLikelyServerAddress()
        {
            // Stays null unless one of the branches below finds an address.
            var result = default(Uri);

            // An explicit ServerAddress always wins, even when RememberLastConnectedServerAddress
            // is true. Preferences are read only when no address was given.
            if (ServerAddress != null)
            {
                result = ServerAddress;
            }
            else if (RememberLastConnectedServerAddress)
            {
                // Any exception from reading the stored value or parsing it is logged and
                // swallowed. The result stays null, and the exception never reaches the caller.
                try
                {
                    // When ServerAddress is provided null or default, we check in the Preferences
                    // in case it was previously set as the last connected address.
                    var address = Preferences.GetValue<string>(LastConnectedServerAddressKey, null);
                    // UriKind.Absolute makes a relative or malformed stored string throw, which
                    // lands in the catch below. A lookup that yields null leaves the result null.
                    if (address != null)
                        result = new Uri(address, UriKind.Absolute);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, SR.UnableToRestoreLastConnectedServerAddress);
                }
            }

            // Null when no explicit address is set and either remembering is off or nothing usable
            // was stored.
            return result;
        }
    }
}
