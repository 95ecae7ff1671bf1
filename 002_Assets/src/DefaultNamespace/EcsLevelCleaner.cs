/*
 * Destroys every non-prefab entity that carries LevelEntity in the default world, and returns
 * early when that world is missing or holds no such entity. It takes one snapshot array and makes
 * two passes over it: first the entities with a LinkedEntityGroup buffer, whose destruction also
 * removes the entities listed in their groups, then whatever is left.
 */
using ProjSun.ECS.Components;
using Unity.Entities;

namespace DefaultNamespace
{
    public static class EcsLevelCleaner
    {
        public static void DestroyLevelEntities()
        {
            World world = World.DefaultGameObjectInjectionWorld;
            // With no live default world there is nothing to clean, so the method returns.
            if (world == null || !world.IsCreated)
                return;

            var entityManager = world.EntityManager;
            
            // Complete all dependencies before any destruction
            entityManager.CompleteDependencyBeforeRO<LevelEntity>();
            entityManager.CompleteDependencyBeforeRO<LinkedEntityGroup>();

            using var query = entityManager.CreateEntityQuery(new EntityQueryDesc
            {
                All = new ComponentType[] { ComponentType.ReadOnly<LevelEntity>() },
                None = new ComponentType[] { ComponentType.ReadOnly<Prefab>() }
            });

            if (query.IsEmptyIgnoreFilter)
                return;

            // The Temp array is a snapshot, so it still holds handles that earlier destructions in
            // either pass have already removed.
            var entities = query.ToEntityArray(Unity.Collections.Allocator.Temp);
            
            // Destroy linked entity groups first
            for (int i = 0; i < entities.Length; i++)
            {
                var entity = entities[i];
                // An entity listed in an earlier root's group is already gone by now, and Exists
                // skips that stale handle.
                if (!entityManager.Exists(entity))
                    continue;

                if (!entityManager.HasBuffer<LinkedEntityGroup>(entity))
                    continue;

                entityManager.DestroyEntity(entity);
            }

            // Destroy roots
            for (int i = 0; i < entities.Length; i++)
            {
                var entity = entities[i];
                if (!entityManager.Exists(entity))
                    continue;

                entityManager.DestroyEntity(entity);
            }

            entities.Dispose();
        }
    }
}
