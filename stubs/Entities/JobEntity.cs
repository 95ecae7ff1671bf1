// Stand-in for Unity.Entities' IJobEntity (source-generated in Unity): Execute is found by reflection once per job
// type and compiled to a delegate that passes each component by reference into the world's stores; the job runs
// at once for each matching entity. Without a query, the query comes from Execute's parameters and the job's
// WithAll/WithNone/WithPresent/WithDisabled attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Unity.Jobs;

namespace Unity.Entities
{
    public interface IJobEntity
    {
    }

    public static class IJobEntityExtensions
    {
        /// <summary>
        /// Execute runs on the calling thread for every match before this returns, and the given
        /// dependsOn comes back unchanged, whereas Unity schedules the job on worker threads and
        /// returns a new handle for it.
        /// </summary>
        public static JobHandle Schedule<T>(this T job, JobHandle dependsOn = default) where T : struct, IJobEntity
        {
            JobEntityRunner<T>.Run(ref job, null);
            return dependsOn;
        }

        public static JobHandle Schedule<T>(this T job, EntityQuery query, JobHandle dependsOn = default) where T : struct, IJobEntity
        {
            JobEntityRunner<T>.Run(ref job, query);
            return dependsOn;
        }

        /// <summary>
        /// Same as Schedule in this stub: entities are visited one by one in query order on the
        /// calling thread, not split across worker threads by chunk as in Unity.
        /// </summary>
        public static JobHandle ScheduleParallel<T>(this T job, JobHandle dependsOn = default) where T : struct, IJobEntity
        {
            JobEntityRunner<T>.Run(ref job, null);
            return dependsOn;
        }

        public static JobHandle ScheduleParallel<T>(this T job, EntityQuery query, JobHandle dependsOn = default) where T : struct, IJobEntity
        {
            JobEntityRunner<T>.Run(ref job, query);
            return dependsOn;
        }

        public static void Run<T>(this T job) where T : struct, IJobEntity
        {
            JobEntityRunner<T>.Run(ref job, null);
        }
    }

    internal static class JobEntityRunner<T> where T : struct
    {
        private delegate void ExecuteCall(ref T job, ComponentStore[] stores, int entityIndex, Entity entity, int indexInQuery);

        private static readonly List<Type> _storeTypes = new List<Type>();
        private static readonly EntityQueryDesc _desc;
        private static readonly ExecuteCall _execute;
        private static readonly Dictionary<World, EntityQuery> _queries = new Dictionary<World, EntityQuery>();

        static JobEntityRunner()
        {
            MethodInfo method = typeof(T).GetMethod("Execute", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?? throw new InvalidOperationException($"{typeof(T).Name} has no Execute method.");
            ParameterExpression job = Expression.Parameter(typeof(T).MakeByRefType(), "job");
            ParameterExpression stores = Expression.Parameter(typeof(ComponentStore[]), "stores");
            ParameterExpression entityIndex = Expression.Parameter(typeof(int), "entityIndex");
            ParameterExpression entity = Expression.Parameter(typeof(Entity), "entity");
            ParameterExpression indexInQuery = Expression.Parameter(typeof(int), "indexInQuery");

            var all = new List<Type>();
            var present = new List<Type>();
            var arguments = new List<Expression>();
            foreach (ParameterInfo parameter in method.GetParameters())
            {
                Type type = parameter.ParameterType.IsByRef ? parameter.ParameterType.GetElementType() : parameter.ParameterType;
                if (type == typeof(Entity))
                {
                    arguments.Add(entity);
                }
                else if (parameter.GetCustomAttribute<EntityIndexInQuery>() != null)
                {
                    arguments.Add(indexInQuery);
                }
                else if (parameter.GetCustomAttribute<ChunkIndexInQuery>() != null)
                {
                    // ChunkIndexInQuery is always 0 in this stub, unlike Unity, where it gives the
                    // index of the entity's chunk within the query.
                    arguments.Add(Expression.Constant(0));
                }
                else if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(EnabledRefRW<>) || type.GetGenericTypeDefinition() == typeof(EnabledRefRO<>)))
                {
                    Type component = type.GetGenericArguments()[0];
                    present.Add(component);
                    ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, new[] { typeof(ComponentStore), typeof(int) });
                    arguments.Add(Expression.New(constructor, StoreOf(stores, component), entityIndex));
                }
                else
                {
                    all.Add(type);
                    Type storeType = typeof(ComponentStore<>).MakeGenericType(type);
                    FieldInfo data = storeType.GetField("Data", BindingFlags.Instance | BindingFlags.NonPublic);
                    arguments.Add(Expression.ArrayAccess(Expression.Field(Expression.Convert(StoreOf(stores, type), storeType), data), entityIndex));
                }
            }

            _execute = Expression.Lambda<ExecuteCall>(Expression.Call(job, method, arguments), job, stores, entityIndex, entity, indexInQuery).Compile();

            Type[] Attributed<TAttribute>() where TAttribute : JobQueryAttribute =>
                typeof(T).GetCustomAttributes<TAttribute>().SelectMany(attribute => attribute.Types).ToArray();
            present.AddRange(Attributed<WithPresentAttribute>());
            all.AddRange(Attributed<WithAllAttribute>());
            _desc = new EntityQueryDesc
            {
                All = all.Except(present).Distinct().Select(type => (ComponentType)type).ToArray(),
                Present = present.Distinct().Select(type => (ComponentType)type).ToArray(),
                None = Attributed<WithNoneAttribute>().Select(type => (ComponentType)type).ToArray(),
                Disabled = Attributed<WithDisabledAttribute>().Select(type => (ComponentType)type).ToArray(),
            };
        }

        private static Expression StoreOf(ParameterExpression stores, Type component)
        {
            int slot = _storeTypes.IndexOf(component);
            if (slot < 0)
            {
                slot = _storeTypes.Count;
                _storeTypes.Add(component);
            }

            return Expression.ArrayIndex(stores, Expression.Constant(slot));
        }

        internal static void Run(ref T job, EntityQuery query)
        {
            World world = World.Current ?? World.DefaultGameObjectInjectionWorld;
            if (query == null && !_queries.TryGetValue(world, out query))
            {
                query = new EntityQuery(world, _desc);
                _queries[world] = query;
            }

            ComponentStore[] stores = _storeTypes.Select(world.Store).ToArray();
            List<int> matches = query.Matches();
            for (int i = 0; i < matches.Count; i++)
            {
                int index = matches[i];
                _execute(ref job, stores, index, world.EntityAt(index), i);
            }
        }
    }
}
