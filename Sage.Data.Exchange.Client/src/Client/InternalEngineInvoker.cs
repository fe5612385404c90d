/*
 * Finds an engine's operation method by reflection and lists its parameters, builds a value for
 * each from the command line and the core engine, and calls the method. Program creates the
 * invoker, asks the factory for a value per listed parameter and passes the non-null ones to
 * Invoke by name. Invoke fills the gaps from defaults and waits on a returned task, so callers
 * always get a plain result back.
 */
namespace Sage.Data.Exchange.Client
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using Sage.Data.Exchange.Engine;
    using Sage.Data.Exchange.Model;

    /// <summary>
    /// A parameter's name and declared type: the factory picks a value by type, Invoke matches
    /// values by name.
    /// </summary>
    public class InternalEngineParameter
    {
        public InternalEngineParameter(string name, Type type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }

        public Type Type { get; }
    }

    /// <summary>
    /// Calls the engine's operation: the public method marked [EngineOperation] whose name is the operation, ignoring case
    /// </summary>
    public class InternalEngineInvoker
    {
        private readonly IEngine _engine;
        private readonly MethodInfo _method;

        public InternalEngineInvoker(IEngine engine, string operation)
        {
            _engine = engine;
            // If several marked public methods share the name ignoring case, whichever GetMethods
            // yields first is used; an unmarked method of that name is never chosen.
            _method = engine.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.IsDefined(typeof(EngineOperationAttribute), true) && string.Equals(m.Name, operation, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException(string.Format("Operation '{0}' was not found.", operation));
            // Never null, since the method was picked for carrying this attribute.
            var attribute = _method.GetCustomAttribute<EngineOperationAttribute>(true);
            NoLogSuccess = attribute.NoLogSuccess;
            WriteResultToStandardOutput = attribute.WriteResultToStandardOutput;
            JobType = attribute.JobType;
            // Listed in declaration order, which is the order the factory is asked for values.
            Parameters = _method.GetParameters().Select(p => new InternalEngineParameter(p.Name, p.ParameterType)).ToList();
        }

        public bool NoLogSuccess { get; }

        public bool WriteResultToStandardOutput { get; }

        public string JobType { get; }

        public IEnumerable<InternalEngineParameter> Parameters { get; }

        /// <summary>
        /// Calls the operation with the values by parameter name (missing ones take their default), waits for a task and returns its result
        /// </summary>
        public object Invoke(Dictionary<string, object> parameters)
        {
            // For M(IDataset dataset, string filter = "x", int limit) with only "dataset"
            // supplied, the values are that dataset, "x" and 0; a reference parameter with no
            // default gets null.
            object[] values = _method.GetParameters()
                .Select(p => parameters.TryGetValue(p.Name, out object value) ? value
                    : p.HasDefaultValue ? p.DefaultValue
                    : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null)
                .ToArray();
            // Exceptions thrown inside the method arrive wrapped in TargetInvocationException,
            // which Program unwraps.
            object result = _method.Invoke(_engine, values);
            if (result is Task task)
            {
                // Blocks until done; a faulted task's exception is rethrown unwrapped, not as
                // TargetInvocationException, since it surfaces after Invoke returned.
                task.GetAwaiter().GetResult();
                // Task<T> yields its Result; a plain Task yields null.
                return _method.ReturnType.IsGenericType ? _method.ReturnType.GetProperty("Result").GetValue(task) : null;
            }

            return result;
        }
    }

    /// <summary>
    /// The value of an operation parameter, by its type, from the command line
    /// </summary>
    public class InternalEngineParameterFactory
    {
        private readonly DataExchangeCoreEngine _coreEngine;
        private readonly EngineCommandLineArgs _args;

        public InternalEngineParameterFactory(DataExchangeCoreEngine coreEngine, EngineCommandLineArgs args)
        {
            _coreEngine = coreEngine;
            _args = args;
        }

        /// <summary>
        /// The app service named by /app, the dataset named by /dataset, the connectivity adapter named by /conn
        /// (else the app service's for the dataset), a string parameter from the parameters file (or "payload"
        /// from /payload); null when there is none
        /// </summary>
        public object CreateParameterValue(InternalEngineParameter parameter, IEnumerable<InternalEngineParameter> all, string jobType)
        {
            // Checked on every call: with /job given, an operation whose JobType differs ignoring
            // case, or is null, is refused.
            if (_args.JobType != null && !string.Equals(_args.JobType, jobType, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException(string.Format("The job type '{0}' does not run this operation.", _args.JobType));
            }

            return CreateValue(parameter, all);
        }

        private object CreateValue(InternalEngineParameter parameter, IEnumerable<InternalEngineParameter> all)
        {
            // Any AppService subtype is looked up by the /app id; a failed lookup throws instead
            // of leaving the parameter out.
            if (typeof(AppService).IsAssignableFrom(parameter.Type))
            {
                return _coreEngine.GetInitialisedAppService(parameter.Type, _args.AppAdapter)
                    ?? throw new ArgumentException(string.Format("No app service of type '{0}' was found for '{1}'.", parameter.Type.Name, _args.AppAdapter));
            }

            if (parameter.Type == typeof(IDataset))
            {
                return GetDataset(all);
            }

            if (parameter.Type == typeof(IConnectivityAdapter))
            {
                IDataset dataset = GetDataset(all);
                // /conn wins; otherwise the app service names the adapter for the dataset. A
                // non-null dataset implies GetDataset found an app service, so GetAppService is
                // not null there; with neither, the parameter gets null.
                string id = _args.ConnectivityAdapter ?? (dataset == null ? null : GetAppService(all).GetConnectivityAdapter(dataset));
                return id == null ? null : _coreEngine.GetInitializedConnectivityAdapter(id);
            }

            if (parameter.Type == typeof(string))
            {
                // A parameters-file entry wins, even for a parameter named "payload"; other string
                // parameters without an entry get null.
                return _args.Parameters.TryGetValue(parameter.Name, out string value) ? value
                    : string.Equals(parameter.Name, "payload", StringComparison.OrdinalIgnoreCase) ? _args.Payload : null;
            }

            // Any other parameter type gets null, so Invoke falls back to its default.
            return null;
        }

        private AppService GetAppService(IEnumerable<InternalEngineParameter> all)
        {
            // The first AppService-typed parameter's value is fetched again through CreateValue
            // rather than reused from what Program already stored.
            InternalEngineParameter appService = all.FirstOrDefault(p => typeof(AppService).IsAssignableFrom(p.Type));
            return appService == null ? null : (AppService)CreateValue(appService, all);
        }

        private IDataset GetDataset(IEnumerable<InternalEngineParameter> all)
        {
            if (_args.Dataset == null)
            {
                return null;
            }

            // A /dataset given to an operation with no AppService parameter is an error, not
            // ignored.
            AppService appService = GetAppService(all) ?? throw new ArgumentException("The operation takes no dataset.");
            // Identifiers are matched ignoring case.
            return appService.GetDatasets().FirstOrDefault(d => string.Equals(d.Identifier, _args.Dataset, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException(string.Format("Dataset '{0}' was not found.", _args.Dataset));
        }
    }
}
