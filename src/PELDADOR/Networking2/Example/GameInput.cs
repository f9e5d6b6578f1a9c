/*
 * Maps one player's movement and fire keys onto the legacy Input Manager, so several local players
 * can share one keyboard and mouse. Each scheme holds four direction keys and an ordered list of
 * fire keys. DefaultInputSets supplies four ready-made schemes, each with four fire keys. Callers
 * poll GetDirection each frame for a move vector on the XZ plane and query fire keys by their
 * position in the list.
 */
using System.Collections.Generic;
using UnityEngine;
namespace PELDADOR.Networking2.Example
{
    public class GameInput
    {
        public KeyCode Up { get; set; }
        public KeyCode Down { get; set; }
        public KeyCode Left { get; set; }
        public KeyCode Right { get; set; }

        public List<KeyCode> FireKeys { get; set; }
        public GameInput()
        {
            FireKeys = new List<KeyCode>();
        }
        /// <summary>
        /// In every preset, fire indices 0 to 3 are valid. A larger index makes the FireKeys lookup
        /// in the fire queries throw.
        /// </summary>
        public static GameInput[] DefaultInputSets = new GameInput[]{
      new GameInput()
      {
        Up = KeyCode.W,
        Down = KeyCode.S,
        Left = KeyCode.A,
        Right = KeyCode.D,
        FireKeys =new List<KeyCode>()
        {
          KeyCode.Mouse0,
          KeyCode.Mouse1,
          KeyCode.LeftShift,
          KeyCode.Space
        }
      },
      new GameInput()
      {
        Up = KeyCode.I,
        Down = KeyCode.K,
        Left = KeyCode.J,
        Right = KeyCode.L,
        FireKeys =new List<KeyCode>()
        {
          KeyCode.U,
          KeyCode.O,
          KeyCode.N,
          KeyCode.M
        }
      },
      new GameInput()
      {
        Up = KeyCode.Keypad8,
        Down = KeyCode.Keypad5,
        Left = KeyCode.Keypad4,
        Right = KeyCode.Keypad6,
        FireKeys =new List<KeyCode>()
        {
          KeyCode.Keypad7,
          KeyCode.KeypadEnter,
          KeyCode.Keypad1,
          KeyCode.Keypad2
        }
      },
      new GameInput()
      {
        Up = KeyCode.Alpha1,
        Down = KeyCode.Alpha2,
        Left = KeyCode.Alpha3,
        Right = KeyCode.Alpha4,
        FireKeys =new List<KeyCode>()
        {
          KeyCode.Alpha5,
          KeyCode.Alpha6,
          KeyCode.Alpha7,
          KeyCode.Alpha8
        }
      },
    };

        public Vector3 GetDirection()
        {
            // Each held key adds a unit step, so opposite keys cancel out. Diagonals are not
            // normalized: holding Left and Up gives (-1, 0, 1), whose length is about 1.41.
            Vector3 direction = new Vector3();

            if (Input.GetKey(Left))
                direction += new Vector3(-1, 0, 0);
            if (Input.GetKey(Right))
                direction += new Vector3(+1, 0, 0);
            if (Input.GetKey(Up))
                direction += new Vector3(0, 0, +1);
            if (Input.GetKey(Down))
                direction += new Vector3(0, 0, -1);
            return direction;
        }

        /// <summary>
        /// GetFireDown and GetFireUp are true only in the frame where the key changes state.
        /// GetFire stays true for as long as the key is held.
        /// </summary>
        public bool GetFireDown(int index)
        {
            return Input.GetKeyDown(FireKeys[index]);
        }
        public bool GetFireUp(int index)
        {
            return Input.GetKeyUp(FireKeys[index]);
        }
        public bool GetFire(int index)
        {
            return Input.GetKey(FireKeys[index]);
        }
    }
}
