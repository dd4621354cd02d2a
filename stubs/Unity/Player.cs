// Stand-in of the Unity player (the host's loop): runs frames and takes one command a line:
// frames N | click PATH | call PATH METHOD | tap PATH X Y | drag PATH X1 Y1 X2 Y2 |
// pinch PATH X1 Y1 X2 Y2 D | key escape | pause | resume | dump [PATH] | quit
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Player
    {
        /// <summary>Runs commands until the input ends, a quit command or Application.Quit; then the game is told it quits.</summary>
        public static void Run(TextReader input, TextWriter output)
        {
            string line;
            while (!World.QuitRequested && (line = input.ReadLine()) != null)
                if (!Execute(line, output)) break;
            World.Broadcast("OnApplicationQuit");
            output.WriteLine("player stopped");
        }

        /// <summary>Runs one command; false when it is quit.</summary>
        public static bool Execute(string line, TextWriter output)
        {
            string[] a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0 || a[0].StartsWith("#")) return true;
            float F(int i) => float.Parse(a[i], CultureInfo.InvariantCulture);
            try
            {
                switch (a[0])
                {
                    case "frames": Frames(int.Parse(a[1])); break;
                    case "quit": return false;
                    case "pause": World.Broadcast("OnApplicationPause", true); break;
                    case "resume": World.Broadcast("OnApplicationPause", false); break;
                    case "key": Input.down.Add(a[1] == "escape" ? KeyCode.Escape : (KeyCode)Enum.Parse(typeof(KeyCode), a[1], true)); Frames(1); break;
                    case "dump": output.Write(Dump(a.Length > 1 ? Find(a[1]) : null)); break;
                    case "click": Click(Need(a[1]), output); break;
                    case "call": Call(Need(a[1]), a[2], output); break;
                    case "tap": Tap(Need(a[1]), new Vector2(F(2), F(3))); break;
                    case "drag": Drag(Need(a[1]), new Vector2(F(2), F(3)), new Vector2(F(4), F(5))); break;
                    case "pinch": Pinch(Need(a[1]), new Vector2(F(2), F(3)), new Vector2(F(4), F(5)), F(6)); break;
                    default: output.WriteLine("unknown command: " + line); break;
                }
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (Exception e) when (!(e is OutOfMemoryException)) { Debug.LogException(e); }
            return true;
        }

        public static void Frames(int n)
        {
            for (int i = 0; i < n && !World.QuitRequested; i++) World.Frame();
        }

        /// <summary>The object at a scene path from a root ("Canvas/SelectionPanel(Clone)/..."), or null; creates nothing.
        /// A part NAME#N is the N-th (from 0) child of that name in sibling order, else the first active one is taken.</summary>
        public static GameObject Find(string path)
        {
            string[] parts = path.Split('/');
            var candidates = World.roots.Where(r => r.name == parts[0]).OrderBy(r => r.activeInHierarchy ? 0 : 1);
            foreach (var root in candidates)
            {
                Transform cur = root.transform;
                foreach (var p in parts.Skip(1))
                {
                    int hash = p.LastIndexOf('#');
                    if (hash > 0 && int.TryParse(p.Substring(hash + 1), out int n))
                        cur = cur.children.Where(c => c.gameObject.name == p.Substring(0, hash)).ElementAtOrDefault(n);
                    else
                        cur = cur.children.Where(c => c.gameObject.name == p).OrderBy(c => c.gameObject.activeInHierarchy ? 0 : 1).FirstOrDefault();
                    if (cur == null) break;
                }
                if (cur != null) return cur.gameObject;
            }
            return null;
        }
        static GameObject Need(string path) => Find(path) ?? throw new ArgumentException("no object at " + path);

        static bool Blocked(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
                if (t.gameObject.components.OfType<CanvasGroup>().Any(g => !g.blocksRaycasts || !g.interactable)) return true;
            return false;
        }

        /// <summary>A button's persistent call: METHOD on each component of the object that has one taking
        /// no parameter or only a params array (given none).</summary>
        static void Call(GameObject go, string method, TextWriter output)
        {
            bool found = false;
            foreach (var c in go.components.ToList())
            {
                var m = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(x => x.Name == method).Select(x => (x, p: x.GetParameters()))
                    .FirstOrDefault(x => x.p.Length == 0 || x.p.Length == 1 && x.p[0].IsDefined(typeof(ParamArrayAttribute)));
                if (m.x == null) continue;
                found = true;
                m.x.Invoke(c, m.p.Length == 0 ? null : new object[] { Array.CreateInstance(m.p[0].ParameterType.GetElementType(), 0) });
            }
            if (!found) output.WriteLine("no method " + method + " at " + go.name);
        }

        static void Click(GameObject go, TextWriter output)
        {
            var b = go.components.OfType<Button>().FirstOrDefault();
            if (b == null || !go.activeInHierarchy || !b.enabled || !b.interactable || Blocked(go)) { output.WriteLine("not clickable: " + go.name); return; }
            b.onClick.Invoke();
        }

        static void Send<T>(GameObject target, Action<T> call) where T : class
        {
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                var handlers = t.gameObject.components.OfType<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToList();
                if (handlers.Count == 0) continue;
                foreach (var h in handlers) call(h);
                return;
            }
        }

        static PointerEventData Pointer(GameObject target, int id, Vector2 pos, Vector2 delta)
            => new PointerEventData(null) { pointerId = id, position = pos, delta = delta, pointerCurrentRaycast = new RaycastResult { gameObject = target } };

        static void Touches(params Touch[] ts) { Input.touches.Clear(); Input.touches.AddRange(ts); }

        /// <summary>
        /// Only pointer down and up are sent; Unity's event system would also send OnPointerClick
        /// when the press is released over the same object.
        /// </summary>
        static void Tap(GameObject target, Vector2 p)
        {
            Input.mousePosition = p;
            Touches(new Touch { fingerId = 0, position = p, phase = TouchPhase.Began });
            Send<IPointerDownHandler>(target, h => h.OnPointerDown(Pointer(target, 0, p, Vector2.zero)));
            Frames(1);
            Touches(new Touch { fingerId = 0, position = p, phase = TouchPhase.Ended });
            Send<IPointerUpHandler>(target, h => h.OnPointerUp(Pointer(target, 0, p, Vector2.zero)));
            Frames(1);
            Touches();
        }

        const int Steps = 10;

        static void Drag(GameObject target, Vector2 from, Vector2 to)
        {
            Input.mousePosition = from;
            Touches(new Touch { fingerId = 0, position = from, phase = TouchPhase.Began });
            Send<IPointerDownHandler>(target, h => h.OnPointerDown(Pointer(target, 0, from, Vector2.zero)));
            Vector2 last = from;
            for (int i = 1; i <= Steps; i++)
            {
                Vector2 p = Vector2.Lerp(from, to, i / (float)Steps), d = p - last;
                Input.mousePosition = p;
                Touches(new Touch { fingerId = 0, position = p, deltaPosition = d, phase = TouchPhase.Moved });
                // OnBeginDrag comes on the first step whatever the distance, whereas Unity waits
                // until the pointer passes the drag threshold and first sends
                // OnInitializePotentialDrag, which is never sent here.
                if (i == 1) Send<IBeginDragHandler>(target, h => h.OnBeginDrag(Pointer(target, 0, p, d)));
                Send<IDragHandler>(target, h => h.OnDrag(Pointer(target, 0, p, d)));
                Frames(1);
                last = p;
            }
            Touches(new Touch { fingerId = 0, position = to, phase = TouchPhase.Ended });
            Send<IEndDragHandler>(target, h => h.OnEndDrag(Pointer(target, 0, to, Vector2.zero)));
            Send<IPointerUpHandler>(target, h => h.OnPointerUp(Pointer(target, 0, to, Vector2.zero)));
            Frames(1);
            Touches();
        }

        static void Pinch(GameObject target, Vector2 a, Vector2 b, float distance)
        {
            Vector2 dir = (b - a).normalized * (distance / 2 / Steps);
            Touches(new Touch { fingerId = 0, position = a, phase = TouchPhase.Began });
            Send<IPointerDownHandler>(target, h => h.OnPointerDown(Pointer(target, 0, a, Vector2.zero)));
            Touches(new Touch { fingerId = 0, position = a, phase = TouchPhase.Stationary }, new Touch { fingerId = 1, position = b, phase = TouchPhase.Began });
            Send<IPointerDownHandler>(target, h => h.OnPointerDown(Pointer(target, 1, b, Vector2.zero)));
            Vector2 pa = a, pb = b;
            for (int i = 0; i < Steps; i++)
            {
                pa -= dir; pb += dir;
                Touches(new Touch { fingerId = 0, position = pa, deltaPosition = -dir, phase = TouchPhase.Moved }, new Touch { fingerId = 1, position = pb, deltaPosition = dir, phase = TouchPhase.Moved });
                Frames(1);
            }
            Touches(new Touch { fingerId = 0, position = pa, phase = TouchPhase.Ended }, new Touch { fingerId = 1, position = pb, phase = TouchPhase.Ended });
            Send<IPointerUpHandler>(target, h => h.OnPointerUp(Pointer(target, 1, pb, Vector2.zero)));
            Send<IPointerUpHandler>(target, h => h.OnPointerUp(Pointer(target, 0, pa, Vector2.zero)));
            Frames(1);
            Touches();
        }

        /// <summary>The active tree: names, texts, sprites and textures with sizes, interactable, fill.</summary>
        public static string Dump(GameObject from = null)
        {
            var sb = new StringBuilder();
            if (from != null) Dump(from, 0, sb);
            else foreach (var r in World.roots.ToList()) Dump(r, 0, sb);
            return sb.ToString();
        }

        static void Dump(GameObject go, int depth, StringBuilder sb)
        {
            if (!go.activeInHierarchy) return;
            sb.Append(new string(' ', depth * 2)).Append(go.name);
            foreach (var c in go.components)
                switch (c)
                {
                    case Text t: sb.Append(" text=\"").Append(t.text.Replace("\n", "\\n")).Append('"'); break;
                    case Image i:
                        sb.Append(" sprite=").Append(i.sprite == null ? "none" : i.sprite.name == "" ? "blank" : i.sprite.name);
                        if (i.fillAmount != 1) sb.Append(" fill=").Append(i.fillAmount.ToString("0.###", CultureInfo.InvariantCulture));
                        break;
                    case RawImage r: sb.Append(" texture=").Append(r.texture == null ? "none" : r.texture.width + "x" + r.texture.height); break;
                    case Button b: if (!b.interactable) sb.Append(" interactable=false"); break;
                    case CanvasGroup g: if (g.alpha == 0) sb.Append(" hidden"); break;
                }
            sb.Append('\n');
            foreach (var ch in go.transform.children.ToList()) Dump(ch.gameObject, depth + 1, sb);
        }
    }
}
