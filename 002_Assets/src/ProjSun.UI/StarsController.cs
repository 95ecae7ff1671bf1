/*
 * Colors three star graphics by how many penguins have reached the goal, reading the ECS
 * GameplayState singleton every frame. In scenes whose name contains "Tutorial" the object
 * deactivates itself in Awake, so Update never runs there.
 */
using ProjSun.ECS.Components;
using Unity.Entities;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace ProjSun.UI
{
    public sealed class StarsController : MonoBehaviour
    {
        [SerializeField]
        private Graphic star1;

        [SerializeField]
        private Graphic star2;

        [SerializeField]
        private Graphic star3;

        [SerializeField]
        private Color activeColor = new Color(0.30f, 0.85f, 0.30f, 1f);

        [SerializeField]
        private Color inactiveColor = Color.white;

        void Awake(){
            if (SceneManager.GetActiveScene().name.Contains("Tutorial")){
                gameObject.SetActive(false);
            }
        }

        private void Update()
        {
            World world = World.DefaultGameObjectInjectionWorld;
            if (world == null || !world.IsCreated)
            {
                return;
            }

            EntityManager entityManager = world.EntityManager;
            // Completes pending jobs that write GameplayState before the main-thread read; the
            // using declaration below disposes the query when Update returns.
            entityManager.CompleteDependencyBeforeRO<GameplayState>();

            using EntityQuery query = entityManager.CreateEntityQuery(
                ComponentType.ReadOnly<GameplayState>());

            if (query.IsEmptyIgnoreFilter)
            {
                return;
            }

            GameplayState gameplayState = query.GetSingleton<GameplayState>();

            // The thresholds are cumulative: for example, 2500 reached penguins lights star1 and
            // star2 while star3 stays in the inactive color.
            SetStar(star1, gameplayState.ReachedGoalPenguins >= 1000);
            SetStar(star2, gameplayState.ReachedGoalPenguins >= 2000);
            SetStar(star3, gameplayState.ReachedGoalPenguins >= 5000);
        }

        private void SetStar(Graphic star, bool active)
        {
            if (star != null)
            {
                star.color = active ? activeColor : inactiveColor;
            }
        }
    }
}
