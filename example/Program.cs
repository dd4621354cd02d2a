// The host's part: creates the root object GlobalControl with the GlobalControl component and hands
// over to the stand-in player, which reads commands from SCRIPT or standard input.
using System;
using System.IO;
using DigitalColoring;
using UnityEngine;

new GameObject("GlobalControl").AddComponent<GlobalControl>();
using TextReader input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
Player.Run(input, Console.Out);
