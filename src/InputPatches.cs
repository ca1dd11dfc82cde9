/*
 * Uses Harmony patches to show a UI through UIHandler when the local player is set and hide it
 * when the player confirms logout. It also rewrites the IL of Player.Update, InventoryGui.Update
 * and PlayerController.FixedUpdate so that some of their input reads come back false on the frame
 * that LeftAlt or the left joystick bumper goes down. Each transpiler passes every original
 * instruction through unchanged. Right after a matched input call, it adds a call to a static
 * filter, which takes that call's bool result off the stack and pushes a filtered bool back.
 */
using BepInEx;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;



namespace MagicOverhaul
{
    internal partial class MagicOverhaul : BaseUnityPlugin
    {
        /// <summary>
        /// Runs after Player.SetLocalPlayer, so the UI appears once a local player exists.
        /// </summary>
        [HarmonyPatch(typeof(Player), "SetLocalPlayer")]
        private class InitUIPlayer
        {
            private static void Postfix(Player __instance)
            {
                UIHandler.Show();
            }
        }

        /// <summary>
        /// Runs after the logout confirmation, hiding the UI that InitUIPlayer showed.
        /// </summary>
        [HarmonyPatch(typeof(Menu), "OnLogoutYes")]
        private class CloseUIMenuLogout
        {
            private static void Postfix()
            {
                UIHandler.Hide();
            }
        }

        [HarmonyPatch(typeof(Player), "Update")]
        private class Patch_Player_Update
        {
            private static readonly MethodInfo CheckInputKey = AccessTools.Method(typeof(Patch_Player_Update), nameof(Patch_Player_Update.CheckKeyDown));
            private static readonly MethodInfo CheckInputKey2 = AccessTools.Method(typeof(Patch_Player_Update), nameof(Patch_Player_Update.CHECKLB));
            /// <summary>
            /// Only these exact overloads match: Input.GetKey(KeyCode) and
            /// ZInput.GetButton(string).
            /// </summary>
            private static readonly MethodInfo InputKey = AccessTools.Method(typeof(Input), nameof(Input.GetKey), new Type[] { typeof(KeyCode) });
            private static readonly MethodInfo InputJoystick = AccessTools.Method(typeof(ZInput), nameof(ZInput.GetButton), new Type[] { typeof(string) });
            private static readonly MethodInfo GuardianPowerStart = AccessTools.Method(typeof(Player), nameof(Player.StartGuardianPower));

            /// <summary>
            /// Example: on the frame LeftAlt is first pressed, CheckKeyDown(true) returns false. On
            /// the next frame GetKeyDown is false again, so the original true passes through.
            /// </summary>
            public static bool CheckKeyDown(bool activeKey) => activeKey && !Input.GetKeyDown(KeyCode.LeftAlt);

            /// <summary>
            /// Same masking for the "JoyLBumper" button, and only on the frame it goes down.
            /// </summary>
            public static bool CHECKLB(bool activeKey) => activeKey && !ZInput.GetButtonDown("JoyLBumper");

            private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
            {
                foreach (CodeInstruction instruction in instructions)
                {
                    yield return instruction;
                    // Only plain Call opcodes are examined, and these two input methods are
                    // static.
                    if (instruction.opcode == OpCodes.Call)
                    {
                        if (instruction.Calls(Patch_Player_Update.InputKey) || instruction.Calls(Patch_Player_Update.InputJoystick))
                        {
                            // The inserted call consumes the bool pushed by GetKey or GetButton.
                            // It leaves the filtered bool in that value's place, so the code that
                            // follows keeps the same stack shape.
                            yield return new CodeInstruction(OpCodes.Call, Patch_Player_Update.CheckInputKey);
                        }
                        // A GetButton result passes through both filters in order, CheckKeyDown
                        // first and then CHECKLB. So it is masked by either LeftAlt or the bumper.
                        if (instruction.Calls(Patch_Player_Update.InputJoystick))
                        {
                            yield return new CodeInstruction(OpCodes.Call, Patch_Player_Update.CheckInputKey2);
                        }
                    }
                }
                yield break;
            }
        }

        /// <summary>
        /// Only ZInput.GetButton calls in InventoryGui.Update are filtered here, so keyboard reads
        /// there are left unchanged.
        /// </summary>
        [HarmonyPatch(typeof(InventoryGui), "Update")]
        private class Patch_Player_Update2
        {
            /// <summary>
            /// The field resolves Patch_Player_Update.CHECKLB, so the transpiler below inserts
            /// calls to that method.
            /// </summary>
            private static readonly MethodInfo CheckInputKey2 = AccessTools.Method(typeof(Patch_Player_Update), nameof(Patch_Player_Update.CHECKLB));
            private static readonly MethodInfo InputJoystick = AccessTools.Method(typeof(ZInput), nameof(ZInput.GetButton), new Type[] { typeof(string) });

            public static bool CHECKLB(bool activeKey) => activeKey && !ZInput.GetButtonDown("JoyLBumper");

            private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
            {
                foreach (CodeInstruction instruction in instructions)
                {
                    yield return instruction;
                    if (instruction.opcode == OpCodes.Call)
                    {
                        if (instruction.Calls(Patch_Player_Update2.InputJoystick))
                        {
                            yield return new CodeInstruction(OpCodes.Call, Patch_Player_Update2.CheckInputKey2);
                        }
                    }
                }
                yield break;
            }
        }

        /// <summary>
        /// Applies the same bumper-only filtering to ZInput.GetButton calls in
        /// PlayerController.FixedUpdate.
        /// </summary>
        [HarmonyPatch(typeof(PlayerController), "FixedUpdate")]
        private class Patch_Player_Update3
        {
            /// <summary>
            /// Like Patch_Player_Update2, this resolves Patch_Player_Update.CHECKLB as the method
            /// to insert.
            /// </summary>
            private static readonly MethodInfo CheckInputKey2 = AccessTools.Method(typeof(Patch_Player_Update), nameof(Patch_Player_Update.CHECKLB));
            private static readonly MethodInfo InputJoystick = AccessTools.Method(typeof(ZInput), nameof(ZInput.GetButton), new Type[] { typeof(string) });

            public static bool CHECKLB(bool activeKey) => activeKey && !ZInput.GetButtonDown("JoyLBumper");

            private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
            {
                foreach (CodeInstruction instruction in instructions)
                {
                    yield return instruction;
                    if (instruction.opcode == OpCodes.Call)
                    {
                        if (instruction.Calls(Patch_Player_Update3.InputJoystick))
                        {
                            yield return new CodeInstruction(OpCodes.Call, Patch_Player_Update3.CheckInputKey2);
                        }
                    }
                }
                yield break;
            }
        }

    }
}
