/*
 * Emits emote particles from a queue, one at a time, and removes its own GameObject once it has
 * been idle long enough. Awake places the emitter and sets the emission shape, particle size and
 * speed, then derives the lifetime from them. UpdateTexture swaps the particle material's texture.
 * Emit adds to m_EmitQueue and cancels any pending timeout. FixedUpdate drains the queue by one
 * particle per fixed step, and once the queue is empty it starts Coroutine_TimingOut, which
 * destroys the object after TimeOut seconds unless more emotes arrive first.
 */
using System.Collections;

using UnityEngine;

namespace BeatSaberPlus_Multiplayer.Components
{
    internal class EmoteParticleEmitterInstance : MonoBehaviour
    {
        internal ParticleSystem             PS;
        internal ParticleSystemRenderer     PSR;
        internal float TimeOut { get; private set; } = 15f;
        internal float LifeTime;

        private uint            m_EmitQueue;
        private Coroutine       m_Coroutine;
        private GameObject      m_Preview;

        internal void Awake()
        {
            PS  = gameObject.GetComponent<ParticleSystem>();
            PSR = gameObject.GetComponent<ParticleSystemRenderer>();

            transform.localPosition = new Vector3(-0.7f, 1.9f, 9f);

            var l_ShapeModule = PS.shape;
            l_ShapeModule.rotation  = new Vector3(180f, 0f, 0f);
            l_ShapeModule.scale     = new Vector3(5.2f, 2.9f, 3.1f);

            if(m_Preview)
            {
               m_Preview.transform.localScale       = l_ShapeModule.scale;
               m_Preview.transform.localEulerAngles = l_ShapeModule.rotation;
            }

            float l_Size    = 0.54f;
            float l_Speed   = 6.6000004f;

            var l_MainModule            = PS.main;
            l_MainModule.startSize3D    = false;
            l_MainModule.startSize      = l_Size;
            l_MainModule.startSpeed     = l_Speed;
            // Lifetime shrinks as speed grows and is capped at 7 s. With speed 6.6 it is 8 / 5.6 +
            // 1 ≈ 2.43 s. The 0.01 floor keeps the divisor positive for speeds at or below 1.
            l_MainModule.startLifetime  = Mathf.Min(8f / (Mathf.Max(l_Speed - 1f, 0.01f)) + 1f, 7f);

            // Assigning a float sets a constant curve, so reading .constant returns that same
            // ≈2.43 s value.
            LifeTime = l_MainModule.startLifetime.constant;
        }

        internal void UpdateTexture(Texture2D p_Texture)
        {
            PSR.material.mainTexture = p_Texture;
        }

        internal void Emit(uint p_Amount)
        {
            // p_Amount is unsigned, so this check only rejects zero.
            if (p_Amount <= 0)
                return;

            m_EmitQueue += p_Amount;

            // Stopping the timeout here keeps the object alive while the new particles wait in the
            // queue. FixedUpdate starts a fresh timeout once the queue has drained again.
            if (m_Coroutine != null)
            {
                StopCoroutine(m_Coroutine);
                m_Coroutine = null;
            }
        }

        private void FixedUpdate()
        {
            if (m_EmitQueue <= 0)
            {
                // The null check makes sure only one timeout coroutine runs per idle period.
                if (m_Coroutine == null)
                    m_Coroutine = StartCoroutine(Coroutine_TimingOut());

                return;
            }

            if (m_Coroutine != null)
            {
                StopCoroutine(m_Coroutine);
                m_Coroutine = null;
            }

            // Emitting one particle per fixed step spreads a burst out over time: 10 queued
            // particles at a 0.02 s fixed step take 0.2 s.
            --m_EmitQueue;
            PS.Emit(1);
        }

        private IEnumerator Coroutine_TimingOut()
        {
            // Emits during this wait reach Emit or FixedUpdate, which stop this coroutine before
            // the Destroy call runs.
            yield return new WaitForSeconds(TimeOut);
            m_Coroutine = null;
            Destroy(gameObject);
        }
    }
}
