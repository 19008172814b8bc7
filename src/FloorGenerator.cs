/*
 * Builds one floor as a single path of rooms on a square grid. The start room sits in the centre
 * cell; then middleRoomCount distinct rooms from otherRooms are added one step at a time, followed
 * by the optional pre-boss room and the boss room. GenerateNextRoom places one room per call and
 * calls itself again. Whenever a placement is impossible, it marks the floor for a rebuild and
 * returns, and Start calls ConstructFloor to throw the whole layout away and begin again. Each
 * cell on the path records in exitDirection the one direction to the next room, and
 * SetUpRoomNavigator walks that chain from the centre, instantiates the rooms and hands the filled
 * grid to the RoomNavigator on the same object.
 */
using System.Collections.Generic;
using UnityEngine;
using Vector2Int = UnityEngine.Vector2Int;

public class FloorGenerator : MonoBehaviour
{
    [SerializeField] private RoomSpawnCoordinator startRoom;
    [SerializeField] private RoomSpawnCoordinator preBossRoom;
    [SerializeField] private RoomSpawnCoordinator bossRoom;
    [SerializeField] private RoomSpawnCoordinator[] otherRooms;
    [SerializeField] private int middleRoomCount = 4;

    /// <summary>
    /// The grid is indexed [x, y]. During generation its cells hold the scene's template rooms, and
    /// SetUpRoomNavigator replaces each cell on the path with its instantiated copy; cells off the
    /// path stay null.
    /// </summary>
    private RoomSpawnCoordinator[,] floorGenerated;
    /// <summary>
    /// Runs parallel to floorGenerated and holds, for each cell on the path, the one direction
    /// taken to reach the next room. Left lowers x, Right raises x, Bottom lowers y and Top raises
    /// y.
    /// </summary>
    private HallwayTrigger.HallwayTriggerDirection[,] exitDirection;
    private RoomSpawnCoordinator nextRoom;
    /// <summary>
    /// This is the cell of the room placed most recently, and every placement moves it exactly one
    /// step.
    /// </summary>
    private Vector2Int currentIndex;
    private int roomsGenerated;
    private bool rebuildFloor;

    /// <summary>
    /// currentDifficulty is the target for the next middle room, and a room is accepted only if it
    /// is within one of that target. maxDifficulty is the highest roomDifficulty in otherRooms.
    /// </summary>
    private int currentDifficulty, maxDifficulty;
    /// <summary>
    /// These flags hold the fallback search state for when no room fits: the target is first raised
    /// up to maxDifficulty, then lowered to 0. Both flags are cleared after every successful
    /// placement.
    /// </summary>
    private bool hasReachedMaxDifficulty, hasReachedMinDifficulty;

    /// <summary>
    /// Used as a set: a key's presence marks a room as already on this floor, so no room appears
    /// twice. The stored value is always true.
    /// </summary>
    private Dictionary<RoomSpawnCoordinator, bool> roomAlreadyGenerated;

    /// <summary>
    /// Exit directions of the room placed most recently; they decide which entry sides the next
    /// room needs.
    /// </summary>
    [EnumFlags] private HallwayTrigger.HallwayTriggerDirection currentRoomExits;
    
#region Unity standard methods

    private void Awake()
    {
        // Each failed check logs an error, switches the generator off so Start builds no floor,
        // and returns before any template room is hidden.
        if (!startRoom)
        {
            Debug.LogError("No startRoom selected for FloorGenerator.");
            enabled = false;
            return;
        }

        if (!bossRoom)
        {
            Debug.LogError("No endRoom selected for FloorGenerator.");
            enabled = false;
            return;
        }

        // Every middle room must be a distinct entry of otherRooms, so with fewer entries than
        // middleRoomCount a floor could never be completed, and the generator is switched off.
        if (middleRoomCount > otherRooms.Length)
        {
            Debug.LogError("Middle room count desired greater than number of available rooms.");
            enabled = false;
            return;
        }
        
        // The assigned rooms are only templates, so they are hidden here; SetUpRoomNavigator
        // builds the visible copies.
        startRoom.gameObject.SetActive(false);
        if (preBossRoom)
        {
            preBossRoom.gameObject.SetActive(false);
        }
        bossRoom.gameObject.SetActive(false);

        foreach (RoomSpawnCoordinator room in otherRooms)
        {
            room.gameObject.SetActive(false);
        }
    }

    private void Start()
    {
        ConstructFloor();
        // A failed layout only marks the floor for a rebuild and unwinds, so each new attempt
        // starts here instead of nesting inside the failed one.
        while (rebuildFloor)
        {
            ConstructFloor();
        }
    }
#endregion

#region Other methods

    private void ConstructFloor()
    {
        /* NOTES TO READER  
         * I know this function and GenerateNextRoom() are menacingly difficult to understand.
         * There is a high chance, however, that you do not need to understand how this works to add rooms to the floor.
         * You just need to include the other roomTrigger and hallwayTrigger functions in your room prefabs.
         * Check Other Room 2's components for an example.
         */
        
        // This function will determine the floor layout and save it to floorGenerated. Then it will give this
        // grid to a RoomNavigator to actually build the floor.
        roomAlreadyGenerated = new Dictionary<RoomSpawnCoordinator, bool>();

        // The path has at most middleRoomCount + 2 steps from the centre (the middle rooms, the
        // pre-boss and the boss), so a side of 2 * (middleRoomCount + 2) + 1 keeps every step
        // inside the grid. With middleRoomCount 4 this gives 13, and the start room sits at (6,
        // 6).
        int gridSize = (middleRoomCount + 2) * 2 + 1; // assumes all rooms in grid exit to the middle, with one room in middle
        floorGenerated = new RoomSpawnCoordinator[gridSize, gridSize];
        exitDirection = new HallwayTrigger.HallwayTriggerDirection[gridSize, gridSize];
        
        // Designate start room
        currentIndex = new Vector2Int(gridSize/2,gridSize/2);
        floorGenerated[currentIndex.x, currentIndex.y] = startRoom;
        currentRoomExits = startRoom.exitHallways;
        // Every retry comes back through this method, so the walk state is reset here, along with
        // the fresh grids and the cleared used-room set.
        currentDifficulty = 0;
        maxDifficulty = GetMaxDifficulty();
        roomsGenerated = 0;
        rebuildFloor = false;
        hasReachedMaxDifficulty = false;
        hasReachedMinDifficulty = false;


        // Generation runs to completion inside this call, or until a placement fails and marks
        // the floor for a rebuild, which Start then begins.
        GenerateNextRoom();
    }

    /// <summary>
    /// Returns the highest roomDifficulty among otherRooms. It returns 0 if the array is empty or
    /// no difficulty is above 0.
    /// </summary>
    private int GetMaxDifficulty()
    {
        int max = 0;
        foreach (RoomSpawnCoordinator room in otherRooms)
        {
            if (room.roomDifficulty > max)
            {
                max = room.roomDifficulty;
            }
        }

        return max;
    }
    
    /// <summary>
    /// Adds one room per call and then calls itself until the boss is placed. The current room's
    /// exits are turned into the entry sides a neighbour needs. Once middleRoomCount rooms exist,
    /// the pre-boss and boss are attached; otherwise a random unused room near the target
    /// difficulty is picked, and the difficulty window is widened when none fits.
    /// </summary>
    private void GenerateNextRoom() 
    {
        // If current room is bossRoom, all rooms have been generated
        if (floorGenerated[currentIndex.x, currentIndex.y] == bossRoom)
        {
            SetUpRoomNavigator();
            return;
        }

        // Get which ways current room can be exited from
        HallwayTrigger.HallwayTriggerDirection possibleEntrances = 0;
        // An exit on one side of the current room needs an entry on the opposite side of its
        // neighbour: a Left exit maps to a Right entry, Top maps to Bottom, and so on.
        if ((currentRoomExits & HallwayTrigger.HallwayTriggerDirection.Left) != 0)
        {
            possibleEntrances |= HallwayTrigger.HallwayTriggerDirection.Right;
        }
        if ((currentRoomExits & HallwayTrigger.HallwayTriggerDirection.Right) != 0)
        {
            possibleEntrances |= HallwayTrigger.HallwayTriggerDirection.Left;
        }
        if ((currentRoomExits & HallwayTrigger.HallwayTriggerDirection.Top) != 0)
        {
            possibleEntrances |= HallwayTrigger.HallwayTriggerDirection.Bottom;
        }
        if ((currentRoomExits & HallwayTrigger.HallwayTriggerDirection.Bottom) != 0)
        {
            possibleEntrances |= HallwayTrigger.HallwayTriggerDirection.Top;
        }
        
        // If have reached the end of middle rooms, stop
        if (roomsGenerated == middleRoomCount)
        {
            // Without a pre-boss room, the boss attaches straight to the last middle room.
            if (preBossRoom)
            {
                // Any overlap lets the pre-boss in. The side then used is the first one present in
                // that overlap, checked in the order Right, Left, Top, Bottom.
                HallwayTrigger.HallwayTriggerDirection preBossConnections = preBossRoom.entryWays & possibleEntrances;
                if (preBossConnections == 0) 
                {
                    // If no valid path found that way, need to start over
                    Debug.LogWarning("Last middle room generated could not exit to preBossRoom. Reconstructing.");
                    rebuildFloor = true;
                    return;
                }
                
                // Else, just choose one and break loop
                if ((preBossConnections & HallwayTrigger.HallwayTriggerDirection.Right) != 0)
                {
                    // A Right entry means the pre-boss sits one cell to the left, so Left is
                    // recorded as the exit of the cell being left behind. The index moves before
                    // the occupancy check.
                    exitDirection[currentIndex.x, currentIndex.y] = HallwayTrigger.HallwayTriggerDirection.Left;
                    currentIndex.x--;
                    currentRoomExits = preBossRoom.exitHallways & ~HallwayTrigger.HallwayTriggerDirection.Right;
                    // If the target cell is already on the path, the walk has looped back on
                    // itself, so the whole floor is rebuilt rather than overwriting that room.
                    if (floorGenerated[currentIndex.x, currentIndex.y] != null)
                    {
                        Debug.LogWarning("preBossRoom tried to overwrite existing room. Reconstructing.");
                        rebuildFloor = true;
                        return;
                    }
                    floorGenerated[currentIndex.x, currentIndex.y] = preBossRoom;
                }
                else if ((preBossConnections & HallwayTrigger.HallwayTriggerDirection.Left) != 0)
                {
                    exitDirection[currentIndex.x,currentIndex.y] = HallwayTrigger.HallwayTriggerDirection.Right;
                    currentIndex.x++;
                    currentRoomExits = preBossRoom.exitHallways & ~HallwayTrigger.HallwayTriggerDirection.Left;
                    if (floorGenerated[currentIndex.x, currentIndex.y] != null)
                    {
                        Debug.LogWarning("preBossRoom tried to overwrite existing room. Reconstructing.");
                        rebuildFloor = true;
                        return;
                    }
                    floorGenerated[currentIndex.x, currentIndex.y] = preBossRoom;
                } 
                else if ((preBossConnections & HallwayTrigger.HallwayTriggerDirection.Top) != 0)
                {
                    exitDirection[currentIndex.x,currentIndex.y] = HallwayTrigger.HallwayTriggerDirection.Bottom;
                    currentIndex.y--;
                    currentRoomExits = preBossRoom.exitHallways & ~HallwayTrigger.HallwayTriggerDirection.Top;
                    if (floorGenerated[currentIndex.x, currentIndex.y] != null)
                    {
                        Debug.LogWarning("preBossRoom tried to overwrite existing room. Reconstructing.");
                        rebuildFloor = true;
                        return;
                    }
                    floorGenerated[currentIndex.x, currentIndex.y] = preBossRoom;
                }
                else if ((preBossConnections & HallwayTrigger.HallwayTriggerDirection.Bottom) != 0)
                {
                    exitDirection[currentIndex.x, currentIndex.y] = HallwayTrigger.HallwayTriggerDirection.Top;
                    currentRoomExits = preBossRoom.exitHallways & ~HallwayTrigger.HallwayTriggerDirection.Bottom;
                    currentIndex.y++;
                    if (floorGenerated[currentIndex.x, currentIndex.y] != null)
                    {
                        Debug.LogWarning("preBossRoom tried to overwrite existing room. Reconstructing.");
                        rebuildFloor = true;
                        return;
                    }
                    floorGenerated[currentIndex.x, currentIndex.y] = preBossRoom;
                }

                // Recomputed from the pre-boss room's exits, so the boss is matched against the
                // pre-boss and not against the last middle room.
                possibleEntrances = 0;
                if ((currentRoomExits & HallwayTrigger.HallwayTriggerDirection.Left) != 0)
                {
                    possibleEntrances |= HallwayTrigger.HallwayTriggerDirection.Right;
                }
                if ((currentRoomExits & HallwayTrigger.HallwayTriggerDirection.Right) != 0)
                {
                    possibleEntrances |= HallwayTrigger.HallwayTriggerDirection.Left;
                }
                if ((currentRoomExits & HallwayTrigger.HallwayTriggerDirection.Top) != 0)
                {
                    possibleEntrances |= HallwayTrigger.HallwayTriggerDirection.Bottom;
                }
                if ((currentRoomExits & HallwayTrigger.HallwayTriggerDirection.Bottom) != 0)
                {
                    possibleEntrances |= HallwayTrigger.HallwayTriggerDirection.Top;
                }
            }
            
            // The boss attaches the same way as the pre-boss: any overlap is enough, and it takes
            // the first side of that overlap in the order Right, Left, Top, Bottom. The boss's own
            // exits are never read.
            HallwayTrigger.HallwayTriggerDirection possibleConnections = bossRoom.entryWays & possibleEntrances;
            if (possibleConnections == 0) 
            {
                // If no valid path found that way, need to start over
                Debug.LogWarning("Last room generated could not exit to endRoom. Reconstructing.");
                rebuildFloor = true;
                return;
            }
            
            // Else, just choose one and break loop
            if ((possibleConnections & HallwayTrigger.HallwayTriggerDirection.Right) != 0)
            {
                exitDirection[currentIndex.x,currentIndex.y] = HallwayTrigger.HallwayTriggerDirection.Left;
                currentIndex.x--;
                if (floorGenerated[currentIndex.x,currentIndex.y] != null)
                {
                    Debug.LogWarning("End room tried to overwrite existing room. Reconstructing.");
                    rebuildFloor = true;
                    return;
                }
                floorGenerated[currentIndex.x,currentIndex.y] = bossRoom;
            }
            else if ((possibleConnections & HallwayTrigger.HallwayTriggerDirection.Left) != 0)
            {
                exitDirection[currentIndex.x,currentIndex.y] = HallwayTrigger.HallwayTriggerDirection.Right;
                currentIndex.x++;
                if (floorGenerated[currentIndex.x,currentIndex.y] != null)
                {
                    Debug.LogWarning("End room tried to overwrite existing room. Reconstructing.");
                    rebuildFloor = true;
                    return;
                }
                floorGenerated[currentIndex.x,currentIndex.y] = bossRoom;
            } 
            else if ((possibleConnections & HallwayTrigger.HallwayTriggerDirection.Top) != 0)
            {
                exitDirection[currentIndex.x,currentIndex.y] = HallwayTrigger.HallwayTriggerDirection.Bottom;
                currentIndex.y--;
                if (floorGenerated[currentIndex.x,currentIndex.y] != null)
                {
                    Debug.LogWarning("End room tried to overwrite existing room. Reconstructing.");
                    rebuildFloor = true;
                    return;
                }
                floorGenerated[currentIndex.x,currentIndex.y] = bossRoom;
            }
            else if ((possibleConnections & HallwayTrigger.HallwayTriggerDirection.Bottom) != 0)
            {
                exitDirection[currentIndex.x,currentIndex.y] = HallwayTrigger.HallwayTriggerDirection.Top;
                currentIndex.y++;
                if (floorGenerated[currentIndex.x,currentIndex.y] != null)
                {
                    Debug.LogWarning("End room tried to overwrite existing room. Reconstructing.");
                    rebuildFloor = true;
                    return;
                }
                floorGenerated[currentIndex.x,currentIndex.y] = bossRoom;
            }

            // The boss ends the chain, so its cell gets no exitDirection.
            SetUpRoomNavigator();
            return;
        }
        
        // Check if there is a viable next room
        // This is not deterministic, so to save the state during debugging we can unmark set the seed before
        //    calling this function.
        RoomSpawnCoordinator newRoom = null;

        // Create list of rooms that have not been generated
        List<RoomSpawnCoordinator> generateList = new List<RoomSpawnCoordinator>();
        // Collects every otherRooms entry that is not yet on this floor.
        for (int i = 0; i < otherRooms.Length; i++)
        {
            if (!roomAlreadyGenerated.ContainsKey(otherRooms[i]))
            {
                generateList.Add(otherRooms[i]);
            }
        }

        // Copied into an array so the shuffle below can swap entries in place.
        RoomSpawnCoordinator[] fisherArray = new RoomSpawnCoordinator[generateList.Count];
        generateList.CopyTo(fisherArray, 0);
 
        // This is a Fisher-Yates shuffle. Random.Range with int arguments excludes the upper
        // bound, so slot i swaps with a random slot from i to the end, which gives every order of
        // candidates the same chance.
        for (int i = 0; i < fisherArray.Length; i++)
        {
            RoomSpawnCoordinator temp = fisherArray[i];
            int randomIndex = UnityEngine.Random.Range(i, fisherArray.Length);
            fisherArray[i] = fisherArray[randomIndex];
            fisherArray[randomIndex] = temp;
        }
        

        for (int candidateIndex = 0; candidateIndex < fisherArray.Length; candidateIndex++)
        {
            RoomSpawnCoordinator potentialNextRoom = fisherArray[candidateIndex];
            // Only rooms within one of the target difficulty qualify; for example, a target of 2
            // accepts difficulties 1, 2 and 3.
            if (potentialNextRoom.roomDifficulty > currentDifficulty + 1 || potentialNextRoom.roomDifficulty < currentDifficulty - 1)
            {
                continue;
            }
            // These are the sides where the candidate has an entry and the current room has a
            // matching exit; zero means the candidate cannot attach here.
            HallwayTrigger.HallwayTriggerDirection candidateConnections = potentialNextRoom.entryWays & possibleEntrances;
            if (candidateConnections != 0)
            {
                // Fisher-Yates shuffle for direction check
                int[] shuffled = { 0, 1, 2, 3 };
                for (int i = 0; i < shuffled.Length; i++)
                {
                    int temp = shuffled[i];
                    int randomIndex = UnityEngine.Random.Range(i, shuffled.Length);
                    shuffled[i] = shuffled[randomIndex];
                    shuffled[randomIndex] = temp;
                }

                // The four directions are tried in the shuffled order, and the first one the
                // candidate can use is taken, so a candidate with several usable sides is attached
                // on a random one. Index 0 moves left, 1 right, 2 down (y - 1) and 3 up (y + 1).
                for (int direction = 0; direction < 4; direction++)
                {
                    int index = shuffled[direction];
                    // Check if this newRoom has a Left exit, and current room has a Right entrance
                    
                    if (index == 0)
                    {
                        if ((candidateConnections & HallwayTrigger.HallwayTriggerDirection.Right) != 0)
                        {
                            newRoom = potentialNextRoom;
                            exitDirection[currentIndex.x,currentIndex.y] = HallwayTrigger.HallwayTriggerDirection.Left;
                            currentIndex.x -= 1;
                            currentRoomExits = newRoom.exitHallways & ~HallwayTrigger.HallwayTriggerDirection.Right;
                            if (floorGenerated[currentIndex.x,currentIndex.y] != null)
                            {
                                Debug.LogWarning("Tried to overwrite existing room. Reconstructing.");
                                rebuildFloor = true;
                                return;
                            }
                            // A room is marked as used only after its cell proves free; if the
                            // cell is occupied, the floor restarts instead.
                            roomAlreadyGenerated[potentialNextRoom] = true;
                            floorGenerated[currentIndex.x,currentIndex.y] = newRoom;
                            break;

                        }
                    }
                    else if (index == 1)
                    {
                        // Check if this newRoom has a right exit, and current room has a left entrance
                        if ((candidateConnections & HallwayTrigger.HallwayTriggerDirection.Left) != 0)
                        {
                            newRoom = potentialNextRoom;
                            exitDirection[currentIndex.x,currentIndex.y] = HallwayTrigger.HallwayTriggerDirection.Right;
                            currentIndex.x += 1;
                            currentRoomExits = newRoom.exitHallways & ~HallwayTrigger.HallwayTriggerDirection.Left;
                            if (floorGenerated[currentIndex.x,currentIndex.y] != null)
                            {
                                Debug.LogWarning("Tried to overwrite existing room. Reconstructing.");
                                rebuildFloor = true;
                                return;
                            }
                            roomAlreadyGenerated[potentialNextRoom] = true;
                            floorGenerated[currentIndex.x,currentIndex.y] = newRoom;
                            break;

                        }
                    }
                    else if (index == 2)
                    {
                        // Check if this newRoom has a bottom exit, and current room has a top entrance
                        if ((candidateConnections & HallwayTrigger.HallwayTriggerDirection.Top) != 0)
                        {
                            newRoom = potentialNextRoom;
                            exitDirection[currentIndex.x,currentIndex.y] = HallwayTrigger.HallwayTriggerDirection.Bottom;
                            
                            currentIndex.y -= 1;
                            currentRoomExits = newRoom.exitHallways & ~HallwayTrigger.HallwayTriggerDirection.Top;
                            if (floorGenerated[currentIndex.x,currentIndex.y] != null)
                            {
                                Debug.LogWarning("Tried to overwrite existing room. Reconstructing.");
                                rebuildFloor = true;
                                return;
                            }
                            roomAlreadyGenerated[potentialNextRoom] = true;
                            floorGenerated[currentIndex.x,currentIndex.y] = newRoom;
                            break;
                        }
                    }
                    else if (index == 3)
                    {
                        // Check if this newRoom has a top exit, and current room has a bottom entrance
                        if ((candidateConnections & HallwayTrigger.HallwayTriggerDirection.Bottom) != 0)
                        {
                            
                            newRoom = potentialNextRoom;
                            exitDirection[currentIndex.x,currentIndex.y] = HallwayTrigger.HallwayTriggerDirection.Top;
                            currentIndex.y += 1;
                            currentRoomExits = newRoom.exitHallways & ~HallwayTrigger.HallwayTriggerDirection.Bottom;
                            if (floorGenerated[currentIndex.x,currentIndex.y] != null)
                            {
                                Debug.LogWarning("Tried to overwrite existing room. Reconstructing.");
                                rebuildFloor = true;
                                return;
                            }
                            roomAlreadyGenerated[potentialNextRoom] = true;
                            floorGenerated[currentIndex.x,currentIndex.y] = newRoom;
                            break;
                        }
                    }
                }
            }

            // The first candidate that attaches ends the search, and the later candidates in the
            // shuffled order are not tried.
            if (newRoom)
            {
                break;
            }
        }
        
        // If no new connection here, try a different path with a new room
        if (!newRoom)
        {
            // When no candidate fits, the target is raised one step per retry until it reaches
            // maxDifficulty, then lowered one step per retry down to 0, and only after that is the
            // floor rebuilt. With target 2 and maxDifficulty 3, the retries use 3, 2, 1 and 0. A
            // target already at maxDifficulty still steps once above it before the descent.
            if (!hasReachedMaxDifficulty)
            {
                currentDifficulty++;
                hasReachedMaxDifficulty = currentDifficulty >= maxDifficulty;
                
                GenerateNextRoom();
                return;
                
            }
            else if (!hasReachedMinDifficulty)
            {
                currentDifficulty--;
                hasReachedMinDifficulty = currentDifficulty == 0;
                
                GenerateNextRoom();
                return;
            }

            Debug.LogWarning("Could not find suitable next room for this path. Reconstructing.");
            rebuildFloor = true;
            return;
        }
        
        // Reset values
        hasReachedMaxDifficulty = false;
        // The fallback flags are cleared so the next room's search starts from its own target.
        hasReachedMinDifficulty = false;
        roomsGenerated++;
        // The target for the next middle room rises in proportion to the rooms placed. With
        // middleRoomCount 4 and maxDifficulty 3, the targets after one to four rooms are
        // round(0.75) = 1, round(1.5) = 2, round(2.25) = 2 and 3, while the first room was chosen
        // with target 0.
        currentDifficulty = (int) Mathf.Round((float)roomsGenerated / middleRoomCount * maxDifficulty);

        GenerateNextRoom();
    }

    /// <summary>
    /// Turns the recorded chain into scene objects. Starting at the centre, it instantiates each
    /// template as a child of this object, replaces the grid cell with the copy, and follows
    /// exitDirection to the next cell until it reaches the cell holding the boss template.
    /// </summary>
    void SetUpRoomNavigator()
    {
        // This equals 2 * middleRoomCount + 4, and halving it gives middleRoomCount + 2, the same
        // centre ConstructFloor used; with 4 middle rooms, 12 / 2 and 13 / 2 are both 6.
        int gridSize = (middleRoomCount + 1) * 2 + 2; 
        currentIndex = new Vector2Int(gridSize / 2, gridSize/2);

        RoomSpawnCoordinator currentRoom = floorGenerated[currentIndex.x, currentIndex.y];
        // The loop compares against the boss template, which is still in the grid because a cell
        // is replaced only once it has been visited.
        while (currentRoom != bossRoom)
        {
            RoomSpawnCoordinator roomCopy = Instantiate(currentRoom, transform);
            // The copy keeps only the one exit on the path, whatever exits its template had.
            roomCopy.exitHallways = exitDirection[currentIndex.x, currentIndex.y];
            floorGenerated[currentIndex.x, currentIndex.y] = roomCopy;
            switch (exitDirection[currentIndex.x, currentIndex.y])
            {
                case HallwayTrigger.HallwayTriggerDirection.Left:
                    currentIndex.x -= 1;
                    break;
                case HallwayTrigger.HallwayTriggerDirection.Right:
                    currentIndex.x += 1;
                    break;
                case HallwayTrigger.HallwayTriggerDirection.Bottom:
                    currentIndex.y -= 1;
                    break;
                case HallwayTrigger.HallwayTriggerDirection.Top:
                    currentIndex.y += 1;
                    break;
                // A zero direction means the chain is broken, so the method returns before the
                // RoomNavigator is given the grid.
                default:
                    Debug.LogError("No exit found when instantiating rooms.");
                    return;
            }

            currentRoom = floorGenerated[currentIndex.x, currentIndex.y];
        }
        // One last call for boss room to clean it up
        floorGenerated[currentIndex.x, currentIndex.y] = Instantiate(currentRoom, transform);
        
        // Since RoomNavigator was not instantiated, these properties were never set. Do it now.
        GetComponent<RoomNavigator>().rooms = floorGenerated;
        // The navigator starts at the centre cell, where the start room's copy now sits.
        GetComponent<RoomNavigator>().currentRoom = new Vector2Int(gridSize/2, gridSize/2);
    }
#endregion
}
