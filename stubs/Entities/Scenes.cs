// Stand-in for Unity.Scenes: a SubScene bakes its authoring objects into the default world when enabled (they are
// not live GameObjects, as in a player build) and removes what it loaded when disabled; its scene entity carries
// the SubScene as a component object.
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;

namespace Unity.Scenes
{
    public class SubScene : MonoBehaviour
    {
        public bool AutoLoadScene = true;

        // Stand-in: the authoring GameObjects of the subscene's scene asset (Unity keeps them in their own scene
        // file). The host creates them as assets, so they run no messages and are not found in the scene.
        public List<GameObject> SceneContent = new List<GameObject>();

        private World _world;
        private Entity _sceneEntity;
        private List<Entity> _loaded;

        internal bool IsLoaded => _loaded != null;

        private void OnEnable()
        {
            if (!AutoLoadScene)
            {
                return;
            }

            _world = World.DefaultGameObjectInjectionWorld;
            _sceneEntity = _world.EntityManager.CreateEntity();
            _world.EntityManager.SetName(_sceneEntity, name);
            _world.EntityManager.AddComponentObject(_sceneEntity, this);

            var context = new BakingContext(_world, SceneContent);
            context.BakeAll();
            _loaded = context.Created;
        }

        private void OnDisable()
        {
            if (_world == null || !_world.IsCreated)
            {
                return;
            }

            EntityManager entityManager = _world.EntityManager;
            foreach (Entity entity in _loaded ?? new List<Entity>())
            {
                entityManager.DestroyEntity(entity);
            }

            entityManager.DestroyEntity(_sceneEntity);
            _loaded = null;
        }
    }

    public static class SceneSystem
    {
        public static bool IsSceneLoaded(WorldUnmanaged world, Entity sceneEntity)
        {
            EntityManager entityManager = world.World.EntityManager;
            return entityManager.Exists(sceneEntity)
                && entityManager.HasComponent<SubScene>(sceneEntity)
                && entityManager.GetComponentObject<SubScene>(sceneEntity).IsLoaded;
        }
    }
}
