using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;

namespace MagicOverhaul;

internal partial class MagicOverhaul
{
    private partial class Patch_Player_Update3
    {
        /// <summary>
        /// Each original instruction is emitted unchanged; the only change is one extra call placed
        /// directly after every joystick button call.
        /// </summary>
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            foreach (CodeInstruction instruction in instructions)
            {
                yield return instruction;

                // Passes the joystick button result through CheckInputKey
                if (instruction.opcode == OpCodes.Call && instruction.Calls(InputJoystick))
                {
                    // This call takes the joystick result left on the stack and leaves its own
                    // result there in its place.
                    yield return new CodeInstruction(OpCodes.Call, CheckInputKey2);
                }
            }
        }
    }
}
