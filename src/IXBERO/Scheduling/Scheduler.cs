using System.Collections.Generic;
using System.Collections;
using System;
using UnityEngine;

using IXBERO.Core;
using IXBERO.Core.Utilities;
using StackTraceUtility = IXBERO.Core.Utilities.StackTraceUtility;

namespace IXBERO.Scheduling {
    // Runs a number of long-running tasks ("coroutines") in serial
    public class Scheduler : SingletonMonobehaviour<Scheduler>, IComparer<IEnumerator> {

        /// <summary>
        /// Tie-break order numbers, given out lazily the first time a routine is compared.
        /// </summary>
        private int _nextUniqueIdentifier = 0;
        private SortedDictionary<IEnumerator, IEnumerator> _routines = null;


        private SortedDictionary<IEnumerator, IEnumerator> Routines {
            get {
                // Created lazily because the comparer is this instance.
                if (_routines == null)
                    _routines = new SortedDictionary<IEnumerator, IEnumerator>(this);

                return _routines;
            }
        }

        private Dictionary<IEnumerator, int> _uniqueIdentifiers = new Dictionary<IEnumerator, int>();
        private Dictionary<IEnumerator, List<IEnumerator>> _parents = new Dictionary<IEnumerator, List<IEnumerator>>();
        private Dictionary<IEnumerator, GameObject> _gameObjects = new Dictionary<IEnumerator, GameObject>();
        private Dictionary<IEnumerator, string> _debugInfo = new Dictionary<IEnumerator, string>();

        private void Update() {
            // Iterates a copy, because Execute removes and re-adds keys while the loop runs.
            foreach (IEnumerator routine in new List<IEnumerator>(Routines.Keys)) {
                // A step earlier in this loop may have stopped this routine.
                if (!IsRunning(routine))
                    continue;

                object yielded = routine.Current;
                if (yielded != null) {
                    if (yielded is double) {
                        // Timers sort by wake time, so the first one still waiting means every
                        // later one is too.
                        if (TimeLeft(routine) > 0d) {
                            // If this routine's still waiting, then the ones after must be too
                            break;
                        }
                    } else if (yielded is WWW) {
                        WWW www = (WWW)yielded;

                        if (!www.isDone) {
                            // A pending download skips only this routine, since downloads are not
                            // ordered by finish time.
                            continue; // Not done, go another round
                        }
                    }
                }

                Execute(routine);
            }
        }

        /// <summary>
        /// Order is: no yield first, then non-timers, then timers by wake time, then creation
        /// order. Example: wake times 5.0 and 3.0 give 3.0 first.
        /// </summary>
        public int Compare(IEnumerator xEnum, IEnumerator yEnum) {

            // Determine which one is due to be run first
            object x = xEnum.Current;
            object y = yEnum.Current;

            // If both are null this falls through to the tie-break.
            if (x == null || y == null) {

                // If one has current set but the other doesn't, then the one without
                // its Current set should be run first
                
                if (x != null)
                    return 1; // y first

                if (y != null)
                    return -1; // x first

            } else if (x is double || y is double) {

                // Not that this accounts for a weird situation when there
                // are two doubles with Mathf.Infinity as their value.
                // Infinity - Infinity = NaN. Ouch.
                if (!(x is double))
                    return -1; // x first

                if (!(y is double))
                    return 1; // y first

                // This is not using Mathf.Approximately because if you have a bunch of
                // things like (with decimals offset at even 1/10th differences)
                // 0
                // 0.0001
                // 0.0002
                // 0.0003
                // 0.0004
                // at a tight frame rate, like 300+ frames per second, could mean that they
                // all pass within Approximately, when really they're just different.

                double xd = (double)x;
                double yd = (double)y;

                if (xd < yd)
                    return -1; // x first

                if (xd > yd)
                    return 1; // y first
            }
            

            // If they're both WaitForEndOfFrames at the same time, or neither of them
            // are timers, then we're just relying on whichever one was created first

            if (!_uniqueIdentifiers.ContainsKey(xEnum))
                _uniqueIdentifiers[xEnum] = _nextUniqueIdentifier++;

            if (!_uniqueIdentifiers.ContainsKey(yEnum))
                _uniqueIdentifiers[yEnum] = _nextUniqueIdentifier++;

            // Subtracting the ids matches their order as long as the ids stay small enough not to
            // overflow.
            return _uniqueIdentifiers[xEnum] - _uniqueIdentifiers[yEnum];
        }


		/// <summary>
		/// Now you can associate your routines with the gameobject and the event log will be more understandable
		/// </summary>
		public void StartRoutine(IEnumerator routine, GameObject go){ 
			if(go!=null){
				_gameObjects.Add(routine, go);
				_debugInfo.Add(routine, string.Format("{0}: {1}", FullName(go), StackTraceUtility.ExtractStackTrace()));
			}
			StartRoutine(routine);
		}
		private string FullName(GameObject go){
			string name = string.Empty;
			
			// Builds a path from the root down, for example "Root/Panel/Button".
			for(Transform t = go.transform; t != null; t = t.parent){
				if(name.Length == 0){
					name = t.name;
				}else{
					name = string.Format("{0}/{1}", t.name, name);
				}
			}
			return name;
		}

        public void StartRoutine(IEnumerator routine) {
            // Starting a routine that is already scheduled throws; routines are started and
            // stopped, never called twice.
            if (Routines.ContainsKey(routine)) {
                // NO! Coroutines can be recursively called... this is why you _Start Coroutines_ and _Stop Coroutines_ instead of _Call Coroutines_
                throw new SchedulerException("You are calling StartRoutine on a routine that was already started."); // We don't want to bother with multiple instances of the same routine
            }

            Routines.Add(routine, routine);
            // Runs the first step now, not on the next Update.
            Execute(routine);
        }

        public bool IsRunning(IEnumerator routine) {
            return Routines.ContainsKey(routine);
        }

        // If WE are yielding for something you should not use this, the scheduler already has a record of the WWW object
        public void StopRoutine(IEnumerator routine) {
            // Remove returns false for a routine that is waiting on a child, so cleanup then walks
            // up its parents instead.
            bool wasRunningLeaf = Routines.Remove(routine);
            CleanupRoutine(routine, wasRunningLeaf, false);
        }


        [System.Obsolete("You are calling MonoBehaviour.StartCoroutine while you meant to use Scheduler.StartRoutine instead.", true)]
        public new void StartCoroutine(IEnumerator routine) {
            throw new System.InvalidOperationException("You are calling MonoBehaviour.StartCoroutine while you meant to use Scheduler.StartRoutine instead.");
        }

        [System.Obsolete("You are calling MonoBehaviour.StopCoroutine while you meant to use Scheduler.StopRoutine instead.", true)]
        public new void StopCoroutine(IEnumerator routine) {
            throw new System.InvalidOperationException("You are calling MonoBehaviour.StopCoroutine while you meant to use Scheduler.StopRoutine instead.");
        }

        public void ExecuteNextFrame(GameObject go, Action action) {
            StartRoutine(NextFrame(action), go);
        }

        public void ExecuteNextFrame(Action action) {
            StartRoutine(NextFrame(action));
        }

        [Obsolete("This is nasty! Just keep track of your routines, and clean them up yourself.", false)]
        public void DestroyedGameObject(GameObject go) {
            IEnumerator key;
            // Starts over after each stop, because StopRoutine changes _gameObjects and the
            // enumeration cannot go on.
            do {
                key = null;

                foreach (KeyValuePair<IEnumerator, GameObject> entry in _gameObjects) {
                    if (ReferenceEquals(entry.Value, go)) {
                        key = entry.Key;
                        break;
                    }
                }

                if (key != null)
                    StopRoutine(key);
            }
            while (key != null);
        }

        // Will mutate Routines (but only to remove the passed routine)
        private void Execute(IEnumerator routine) {
            Routines.Remove(routine);

            GameObject gameObject = null;
            bool moveNext = false;
            
            if (_gameObjects.TryGetValue(routine, out gameObject)) {
                // Unity's overloaded == is true for a destroyed object, so such routines are not
                // advanced and are only logged.
                if (gameObject != null) {
                    try {
                        moveNext = routine.MoveNext();
                    } catch (Exception ex) {
                        // A step that throws ends the routine, so it is cleaned up below.
                        UnityEngine.Debug.LogException(ex);
                    }
                } else { // GameObject destroyed

                    // Unity IEnumerators that are destroyed with their gameobject are disposed.
                    // Meaning "routine.MoveNext()" will error out at some time, depending on your
                    // unity runner. "routine.Current" will maintain it's state at the time of death.
                    string name = "unknown";
                    try {
                        name = gameObject.name;
                    } catch {
                        // during shutdown the gameobject can be destroyed before our subscription to this occurs...
                    }
                    
                    string debugInfo = string.Empty;
                    if (_debugInfo.ContainsKey(routine))
                        debugInfo = "\n" + _debugInfo[routine];

                    UnityEngine.Debug.LogError(string.Format("Routine was still running on gameObject ({0}) that has been destroyed.{1}", name,  debugInfo));
                }
            } else {
                try {
                    moveNext = routine.MoveNext();
                } catch (Exception ex) {
                    UnityEngine.Debug.LogException(ex);
                }
            }

            if (moveNext) {
                object yielded = routine.Current;

                // A yielded IEnumerator parks the parent in _parents; it stays out of Routines
                // until the child ends.
                if (yielded is IEnumerator) {
                    IEnumerator child = (IEnumerator)yielded;

                    // In case one routine yields on another more than once
                    if (!_parents.ContainsKey(child))
                        _parents[child] = new List<IEnumerator>();

                    _parents[child].Add(routine);

                    bool childRunning = IsRunning(child);

                    // A child that some other routine is already waiting on counts as running, so
                    // it is not started twice.
                    if (!childRunning)
                        foreach (List<IEnumerator> list in _parents.Values) {
                            if (list.Contains(child)) {
                                childRunning = true;
                                break;
                            }
                        }

                    // Make sure this child isn't already running before (re)starting it
                    if (!childRunning) {
                        Routines.Add(child, child);

                        if (gameObject != null) {
                            // The child inherits the parent's GameObject, so it stops being
                            // advanced when that object is destroyed.
                            _gameObjects.Add(child, gameObject);
                            _debugInfo.Add(child, string.Format("{0}: {1}", FullName(gameObject), StackTraceUtility.ExtractStackTrace()));
                        }

                        Execute(child);
                    } else {
                        // This is probably due to exceptions thrown in child routines causing child to be CleanUp'ed in there, while remaining in _parents
                        if(_parents[child].Count < 2)
                            UnityEngine.Debug.LogWarning("Child routine was already running, but it had no parent routines!");
                    }
                } else {
                    if (Routines.ContainsKey(routine)) {
                        //Typically occurs when WaitForSeconds has been used in a WaitUntil loop, I would consider this to be a bug in the routine
                        UnityEngine.Debug.LogWarning(string.Format("Routine {0} with Current {1} is already in Routines as {2} with current {3}", routine, routine.Current, Routines[routine], Routines[routine].Current));
                    }
                    // The routine is put back with its new Current as the sort key.
                    Routines.Add(routine, routine);
                }
            } else {
                // If one of the child coroutines above fails to start the clean up for this routine will already have happened
                CleanupRoutine(routine, true, true);
            }
        }

        // leaf, wasRunningLeaf: Whether this is a base routine (a routine that never yield waits on another routine, has no children)
        private void CleanupRoutine(IEnumerator routine, bool leaf, bool executeParents) {
            _gameObjects.Remove(routine);

            _debugInfo.Remove(routine);

            _uniqueIdentifiers.Remove(routine);

            if (leaf) {
                if (_parents.ContainsKey(routine)) {
                    List<IEnumerator> parents = _parents[routine];
                    _parents.Remove(routine);

                    // Put parent routines back in the main list
                    foreach (IEnumerator parent in parents) {
                        // Every waiting parent is re-queued before any is run, because Execute may
                        // change _parents.
                        Routines.Add(parent, parent);
                    }


                    // Run the parents after putting them back in the routines list
                    // (We wouldn't run right now, for instance, in OnDestroyed.Invoke)
                    if (executeParents) {
                        foreach (IEnumerator parent in parents) {
                            Execute(parent);
                        }
                    }
                }
            } else {
                // Go down the food chain
                IEnumerator child = null;
                bool childHadOnlyParent = false;

                // The child this routine waits on; break is needed because the dictionary is
                // changed below.
                foreach (IEnumerator potentialChild in _parents.Keys) {
                    if (_parents[potentialChild].Contains(routine)) {
                        child = potentialChild; // Found it

                        if (_parents[potentialChild].Count > 1) {
                            _parents[potentialChild].Remove(routine);
                        }
                        else {
                            childHadOnlyParent = true;
                        }

                        break;
                    }
                }

                if (child == null) {
                    // This is most likely because a routine yielded another IEnumerator twice. A bug that can only really be trapped by the developer.
                    UnityEngine.Debug.LogWarning("Unable to find routine in _parents");

                    return;
                }

                // When this routine was the child's only parent, the orphaned child is stopped
                // too, and so on down the chain.
                if (childHadOnlyParent) {
                    _parents.Remove(child);

                    bool wasRunning = Routines.Remove(child);

                    CleanupRoutine(child, wasRunning, false);
                }

                // Either way the routines waiting on this one go on
                CleanupRoutine(routine, true, executeParents);
                
            }
        }

        // Special functions to use with yield:

        public static IEnumerator NextFrame(Action action) {
            if (action != null) {
                // Waits one frame so the action runs on the next Update; a null action ends at
                // once.
                yield return null;
                action.Invoke();
            }
        }

        public static double TimeLeft(IEnumerator routine) {
            object current = routine.Current;

            if (current == null) {
                // A tiny positive value, so a routine that yielded null is never treated as a
                // finished timer.
                return 0.000001;
            }

            // Specify how much time is left on this routine's timer, and time passes since FRAME_START.
            if (current is double) {
                double wakeTime = (double)current;
                // Game seconds left until the wake time; zero or less means the routine is due.
                return wakeTime - Timing.time;
            }
            else {
                UnityEngine.Debug.LogWarning(string.Format("TimeLeft requested on routine of which current (type {0}) is not a double", current.GetType()));
                return 0;
            }
        }
    }
    #pragma warning restore 618
}
