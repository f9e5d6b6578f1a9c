/*
 * Debug tool with two modes. With DisplayActive, every 20th fixed step it counts all loaded Unity
 * objects by runtime type, and OnGUI draws the sorted counts in screen columns. With
 * SnapshotAllowed, Right Shift + K walks everything reachable by reflection from those objects,
 * counts values per reference path, and logs the paths whose counts rose since the previous
 * snapshot.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Linq;

public class MemoryLeakDetector : MonoBehaviour
{
    public bool DisplayActive;

    // snapshot: right shift + K

    public bool SnapshotAllowed;
    
    /// <summary>
    /// Fixed-step counter; a sample is taken when it is a multiple of framesBetweenCount.
    /// </summary>
    int frame;

    /// <summary>
    /// Totals from the latest sample, keyed by exact runtime type rather than base type.
    /// </summary>
    private Dictionary<Type, int> typeCounts = new Dictionary<Type, int>(100);

    private List<string> typeOutput = new List<string>(100);

    const int framesBetweenCount = 20;
    
    private void FixedUpdate()
    {
        if (!this.DisplayActive)
        {
            return;
        }

        this.frame++;
        if (this.frame % framesBetweenCount == 0)
        {
            // Counts are zeroed rather than the dictionary cleared, so a type that has vanished
            // stays listed with 0.
            foreach (var key in typeCounts.Keys.ToArray())
            {
                typeCounts[key] = 0;
            }

            var allObjects = GameObject.FindObjectsOfType<UnityEngine.Object>();
            foreach (var obj in allObjects)
            {
                var type = obj.GetType();
                if (!typeCounts.ContainsKey(type))
                {
                    typeCounts[type] = 0;
                }
                typeCounts[type]++;
            }

            this.typeOutput.Clear();
            // Lines are sorted by short type name, e.g. "Material: 42".
            foreach (var type in this.typeCounts.Keys.OrderBy(k => k.Name))
            {
                this.typeOutput.Add(type.Name + ": " + this.typeCounts[type]);
            }
        }
    }

    /// <summary>
    /// Queue entry pairing a reached value with the chain of type and field names that led to it.
    /// </summary>
    class PathAndObject
    {
        public string Path { get; set; }

        public object Object { get; set; }
    }

    /// <summary>
    /// Breadth-first walk: allObjsAndPaths serves as the queue and grows while the index loop reads
    /// it. Every non-null entry adds one to its path's count, even if its object was already seen;
    /// only unseen objects have their fields and array elements enqueued, so cycles end. Paths read
    /// innermost first, e.g. "(System.String)name.(MyComponent)".
    /// </summary>
    private Dictionary<string, int> TakeSnapshot()
    {
        var allObjsAndPaths = GameObject.FindObjectsOfType<UnityEngine.Object>().Select(x => new PathAndObject { Path = "(" + x.GetType().Name + ")", Object = x }).ToList();
        var processedObjects = new Dictionary<object, bool>();
        var pathCounts = new Dictionary<string, int>();
        for (int i = 0; i < allObjsAndPaths.Count; i++)
        {
            var curr = allObjsAndPaths[i];
            // Null field values are enqueued but dropped here before being counted.
            if (curr.Object == null)
            {
                continue;
            }

            if (!pathCounts.ContainsKey(curr.Path))
            {
                pathCounts.Add(curr.Path, 0);
            }
            pathCounts[curr.Path]++;

            if (processedObjects.ContainsKey(curr.Object))
            {
                continue;
            }
            processedObjects[curr.Object] = true;

            var currType = curr.Object.GetType();
            foreach (var field in currType.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            {
                // Pointer fields are skipped before GetValue is tried.
                if (field.FieldType == typeof(void*))
                {
                    continue;
                }
                try
                {
                    var val = field.GetValue(curr.Object);
                    var valType = field.FieldType;
                    if (val != null)
                    {
                        valType = val.GetType();
                    }
                    // Primitive values such as int or float are neither followed nor counted;
                    // strings are.
                    if (valType.IsPrimitive)
                    {
                        continue;
                    }

                    var path = "(" + valType + ")" + field.Name + "." + curr.Path;
                    allObjsAndPaths.Add(new PathAndObject { Path = path, Object = val });
                }
                catch (System.Exception ex)
                {
                    Debug.Log(ex);
                }
            }
            // Array elements are enqueued under a path tagged with the array's own type and "[]",
            // not with the element index.
            if (typeof(System.Array).IsAssignableFrom(currType))
            {
                var arr = (System.Array)curr.Object;
                var elemType = arr.GetType().GetElementType();
                foreach (var val in arr)
                {
                    var valType = elemType;
                    if (val != null)
                    {
                        valType = val.GetType();
                    }
                    if (valType.IsPrimitive)
                    {
                        continue;
                    }
                    var path = "(" + currType + ")[]." + curr.Path;
                    allObjsAndPaths.Add(new PathAndObject { Path = path, Object = val });
                }
            }
        }

        Debug.Log("Snapshot Taken");
        return pathCounts;
    }
    
    /// <summary>
    /// Counts from the previous snapshot; null until the first snapshot, which is only stored.
    /// </summary>
    Dictionary<string, int> lastSnapshot;

    private void Update()
    {
        if (!this.SnapshotAllowed)
        {
            return;
        }
        if (Input.GetKey(KeyCode.RightShift) && Input.GetKeyDown(KeyCode.K))
        {
            var snapshot = this.TakeSnapshot();
            if (this.lastSnapshot != null)
            {
                var diff = new Dictionary<string, int>();
                foreach (var entry in snapshot)
                {
                    var count = entry.Value;
                    if (lastSnapshot.ContainsKey(entry.Key))
                    {
                        count -= lastSnapshot[entry.Key];
                    }
                    // Only growth is reported: a path that went from 3 to 5 logs "Leaked: path:
                    // 2", a new path logs its full count, and shrinking paths are dropped.
                    if (count > 0)
                    {
                        diff[entry.Key] = count;
                    }
                }

                Debug.Log("--------------");
                foreach (var entry in diff.OrderBy(x => x.Key))
                {
                    Debug.Log("Leaked: " + entry.Key + ": " + entry.Value);
                }
                Debug.Log("--------------");
            }
            this.lastSnapshot = snapshot;
        }
    }

    private void OnGUI()
    {
        if (!this.DisplayActive)
        {
            return;
        }

        int xDiff = Screen.width / 4;
        int yDiff = Screen.height;

        GUIStyle labelStyle = new GUIStyle();
        labelStyle.alignment = TextAnchor.UpperLeft;
        // Font size follows screen height so text fits the 2%-high rows.
        labelStyle.fontSize = yDiff * 2 / 100;
        labelStyle.normal.textColor = Color.white;

        for (int i = 0; i < this.typeOutput.Count; i++)
        {
            var text = this.typeOutput[i];
            GUI.Label(new Rect(
                (i / 30) * xDiff,
                30 + (i % 30) * yDiff * 2 / 100,
                xDiff,
                yDiff * 2 / 100), text, labelStyle);
        }
    }
}
