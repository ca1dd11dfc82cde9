using System;
using System.Collections.Generic;
using UnityEngine;
using BepInEx;
using BepInEx.Configuration;
using MagicOverhaul;
using System.Collections;
using System.Diagnostics;
using static MagicOverhaul.ZdoKeys;
using System.Media;
using Random = UnityEngine.Random;
using Debug = System.Diagnostics.Debug;

namespace MagicOverhaul
{
  using Object = UnityEngine.Object;
  internal partial class MagicOverhaul : BaseUnityPlugin
  {
    internal partial class DRUID : MonoBehaviour, IClass
    {
      internal sealed partial class RavenFlightRoutine : IEnumerator<object>, IDisposable, IEnumerator
      {
        /// <summary>
        /// Coroutine body. State 0 starts the flight and state 1 resumes it each frame. Any other
        /// state ends it, and Reset is not supported.
        /// </summary>
        bool IEnumerator.MoveNext()
        {
          switch (state)
          {
            default:
              return false;
            case 0:
              state = -1;
              player = Player.m_localPlayer;
              // The same RPC is sent with true when the flight ends, so every client sees the pair
              // as a matched on/off.
              player.m_nview.InvokeRPC(ZNetView.Everybody, RuntimeSupport.HiddenStrings.MoveWriter(41270), new object[] { false });
              GetterParams.SetParams(player.m_nview.m_zdo, nameof(msInStealth), true, GetterParams.InvokeIndexer);
              player.m_zanim.SetTrigger(RuntimeSupport.HiddenStrings.MoveWriter(2768));
              Object.Instantiate<GameObject>(Druid4Explosion, player.transform.position + Vector3.up, Quaternion.identity);
              raven = Object.Instantiate<GameObject>(Druid4Raven, player.transform.position + Vector3.up, Quaternion.LookRotation(Strategy.SetParams(Strategy.QueryProperty).transform.forward));

              // Gravity is off while the position is driven by hand, and it is turned back on
              // during teardown.
              player.m_body.useGravity = false;

              UltimateMode = true;
              flightTime = 0f;
              break;
            case 1:
              state = -1;
              position = default(Vector3);
              forward = default(Vector3);
              break;
          }

          // Seconds of flight. It is kept but not read in this method.
          flightTime += 1f * Time.deltaTime;
          // The raven always faces the same way as the transform from Strategy. Key-driven tilts
          // below override this only for the current frame.
          raven.transform.rotation = Quaternion.LookRotation(Strategy.SetParams(Strategy.QueryProperty).transform.forward);
          position = raven.transform.position;
          forward = Strategy.SetParams(Strategy.QueryProperty).transform.forward;

          // Speed is doubled (16 instead of 8) while the first checked input is held. For example,
          // 8 units/s at 0.02 s per frame gives 0.16 units per frame.
          speed = Definition.SetParams(RuntimeSupport.HiddenStrings.MoveWriter(41644), Definition.RunProperty) ? 16f : 8f;

          if (Definition.SetParams(RuntimeSupport.HiddenStrings.MoveWriter(41206), Definition.RunProperty))
          {
            position += forward * speed * Time.deltaTime;
          }
          if (Definition.SetParams(RuntimeSupport.HiddenStrings.MoveWriter(41236), Definition.RunProperty))
          {
            position -= forward * speed * Time.deltaTime;
          }
          if (Definition.SetParams(RuntimeSupport.HiddenStrings.MoveWriter(41654), Definition.RunProperty))
          {
            // A 1:2 blend of down and forward tilts the nose about 27 degrees while descending.
            raven.transform.rotation = Quaternion.LookRotation(-raven.transform.up + raven.transform.forward * 2f);
            position.y -= speed * Time.deltaTime;
          }
          if (Definition.SetParams(RuntimeSupport.HiddenStrings.MoveWriter(39936), Definition.RunProperty))
          {
            raven.transform.rotation = Quaternion.LookRotation(raven.transform.up + raven.transform.forward * 2f);
            position.y += speed * Time.deltaTime;
          }

          // The clamp keeps the position at least 1 unit above the height returned for the current
          // spot.
          if (position.y < Connection.SetParams(Expression.SetParams(Expression.ExcludeIndexer), position, Connection.PostIndexer) + 1f)
          {
            position.y = Connection.SetParams(Expression.SetParams(Expression.ExcludeIndexer), position, Connection.PostIndexer) + 1f;
          }

          // This fixed floor is applied after the height clamp, so it wins wherever the returned
          // height plus 1 is below 31.
          if (position.y < 31f)
          {
            position.y = 31f;
          }

          raven.transform.position = position;
          player.transform.position = position;
          player.transform.rotation = raven.transform.rotation;

          // These values are reset every frame and again at teardown, so fall tracking starts
          // fresh once gravity returns.
          player.m_maxAirAltitude = 0f;
          player.m_lastGroundTouch = 0f;

          // The NonAlloc call writes only as many entries as it hits. Clearing first stops hits
          // from earlier frames from being rescanned, and nulls are skipped.
          Array.Clear(owner.COL, 0, owner.COL.Length);
          Physics.OverlapSphereNonAlloc(player.transform.position, 0.1f, owner.COL, Script_Layermask);
          colliders = owner.COL;
          for (colliderIndex = 0; colliderIndex < colliders.Length; colliderIndex++)
          {
            collider = colliders[colliderIndex];
            // Touching a qualifying Player ends the flight and starts the cooldown. The loop keeps
            // scanning the rest of the buffer.
            if (collider != null && Candidate.SetParams(collider.GetComponentInParent<Player>(), null, Candidate.CalculateProperty))
            {
              UltimateMode = false;
              SpellCooldown?.Invoke(index);
            }
            collider = null;
          }
          colliders = null;

          // Flying continues only while all three conditions hold. Otherwise control falls through
          // to teardown in the same frame.
          if (UIHandler.GetEnergy() > 3f && UltimateMode && !Struct.SetParams(player, Struct.ComputeIndexer))
          {
            current = null;
            state = 1;
            return true;
          }

          UltimateMode = false;
          GetterParams.SetParams(player.m_nview.m_zdo, nameof(msInStealth), false, GetterParams.InvokeIndexer);
          // Velocity is zeroed before gravity is re-enabled, so no speed built up during flight
          // carries over.
          player.m_body.velocity = Vector3.zero;
          player.m_body.useGravity = true;
          player.m_lastGroundTouch = 0f;
          player.m_maxAirAltitude = 0f;
          player.m_nview.InvokeRPC(ZNetView.Everybody, RuntimeSupport.HiddenStrings.MoveWriter(41270), new object[] { true });
          Object.Instantiate<GameObject>(Druid4Explosion, player.transform.position, Quaternion.identity);
          // The raven is removed only if it still exists.
          if (raven != null)
          {
            Repository.SetParams(Attr.SetParams(Attr.CalculateParams), raven, Repository.SortProperty);
          }

          SpellToggle?.Invoke(index, false);

          return false;
        }

        object IEnumerator<object>.Current
        {
          [DebuggerHidden]
          get
          {
            return current;
          }
        }

        [DebuggerHidden]
        void IEnumerator.Reset()
        {
          throw new NotSupportedException();
        }

        object IEnumerator.Current
        {
          [DebuggerHidden]
          get
          {
            return current;
          }
        }
      }



      /// <summary>
      /// Coroutine that moves each projectile (key) toward its target Player along an arc from its
      /// stored start point, then applies the hit.
      /// </summary>
      internal sealed class HealProjectilesRoutine : IEnumerator<object>, IDisposable, IEnumerator
      {
        private int state;
        private object current;
        public Dictionary<GameObject, KeyValuePair<Player, Vector3>> projectiles;
        public DRUID owner;
        private float progress;
        private float baseValue;
        private float effectValue;
        private Dictionary<GameObject, KeyValuePair<Player, Vector3>>.Enumerator moveEnumerator;
        private KeyValuePair<GameObject, KeyValuePair<Player, Vector3>> moving;
        private Vector3 arcPeak;
        private Vector3 firstLerp;
        private Vector3 secondLerp;
        private Dictionary<GameObject, KeyValuePair<Player, Vector3>>.Enumerator hitEnumerator;
        private KeyValuePair<GameObject, KeyValuePair<Player, Vector3>> hit;




        object IEnumerator<object>.Current
        {
          [DebuggerHidden]
          get
          {
            return current;
          }
        }


        object IEnumerator.Current
        {
          [DebuggerHidden]
          get
          {
            return current;
          }
        }

        [DebuggerHidden]
        public HealProjectilesRoutine(int initialState)
        {
          state = initialState;
        }

        [DebuggerHidden]
        void IDisposable.Dispose()
        {
        }

        bool IEnumerator.MoveNext()
        {
          KeyValuePair<Player, Vector3> value;
          switch (state)
          {
            default:
              return false;
            case 0:
              state = -1;
              progress = 0f;
              break;
            case 1:
              state = -1;
              break;
          }

          // Progress grows by deltaTime, so the flight lasts about one second. If the local player
          // is gone, it skips straight to the hit phase.
          if (progress < 1f && Player.m_localPlayer != null)
          {
            progress += 1f * Time.deltaTime;
            moveEnumerator = projectiles.GetEnumerator();
            try
            {
              while (moveEnumerator.MoveNext())
              {
                moving = moveEnumerator.Current;
                value = moving.Value;
                if (value.Key != null)
                {
                  // The arc peak is the midpoint raised by 7. The target's position is read live,
                  // so the arc bends as the target moves.
                  arcPeak = value.Value + (value.Key.transform.position - value.Value) / 2f + Vector3.up * 7f;
                  firstLerp = Vector3.Lerp(value.Value, arcPeak, progress);
                  secondLerp = Vector3.Lerp(arcPeak, value.Key.transform.position + Vector3.up, progress);
                  // This is a quadratic Bezier. At progress 0.5 the point is 0.25 start + 0.5 peak
                  // + 0.25 target-plus-up.
                  moving.Key.transform.position = Vector3.Lerp(firstLerp, secondLerp, progress);
                  arcPeak = default(Vector3);
                  firstLerp = default(Vector3);
                  secondLerp = default(Vector3);
                  moving = default(KeyValuePair<GameObject, KeyValuePair<Player, Vector3>>);
                }
              }
            }
            finally
            {
              moveEnumerator.Dispose();
            }
            moveEnumerator = default(Dictionary<GameObject, KeyValuePair<Player, Vector3>>.Enumerator);
            current = null;
            state = 1;
            return true;
          }

          // The base value is read once, at impact time, so later changes apply to the next cast.
          baseValue = mainData[Class.Druid.ToString()].values[2];
          effectValue = SlotValue(baseValue, 2);
          hitEnumerator = projectiles.GetEnumerator();
          try
          {
            while (hitEnumerator.MoveNext())
            {
              hit = hitEnumerator.Current;
              value = hit.Value;
              if (value.Key != null)
              {
                DecoratorParams.SetParams(value.Key, effectValue, true, DecoratorParams.SortIndexer);
                Object.Instantiate<GameObject>(Druid3Impact, value.Key.transform.position, Quaternion.identity);
              }
              // The projectile is destroyed even when its target is null, so no object outlives
              // the coroutine.
              Repository.SetParams(Attr.SetParams(Attr.CalculateParams), hit.Key, Repository.SortProperty);
              hit = default(KeyValuePair<GameObject, KeyValuePair<Player, Vector3>>);
            }
          }
          finally
          {
            hitEnumerator.Dispose();
          }
          hitEnumerator = default(Dictionary<GameObject, KeyValuePair<Player, Vector3>>.Enumerator);
          return false;
        }

        [DebuggerHidden]
        void IEnumerator.Reset()
        {
          throw new NotSupportedException();
        }
      }

      internal sealed partial class Locals
      {
        public Player player;
      }
    }
  }
}
