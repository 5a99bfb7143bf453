/*
 * Runs the lobby's isometric field. It keeps a grid of tiles and a per-tile free/occupied cache,
 * registers field objects, and routes clicks to tiles or to short-lived pointer markers. It also
 * answers tile queries such as nearest tile, ring of tiles and random reachable tile. Awake builds
 * the tile grid from the serialized tile list. Start runs a coroutine that holds saving, replays
 * objects registered too early, and waits for asset-bundle prefabs, object patching, building
 * loads and live characters. Only then does it fill the free cache and set Initialized, so IsFree
 * returns false for every tile until that point. State changes on static objects lock or release
 * their tiles through a subscribed handler.
 */
using UnityEngine;
using System.Collections.Generic;
using AssetBundles;
using IsoTools;
using System.Collections;
using System;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.modules.utils.Json;
using UnityEngine.SceneManagement;
using UnityUtils.GameEventModule;

namespace Assets.Scripts.Lobby
{
    public class IsoFieldController : BaseIsoFieldController{

        [Header("Объекты на поле")]
        public IsoFieldObject[] randomStaticObjects;

        [Header("Префаб маркера показывающего куда пойдет капитан")]
        public GameObject wayPointerPrefab;

        public GameObject negativePointerPrefab;

        [Header("Префабы загрузки которых из бандлов нужно дождать перед иниициализацией")]
        public List<ObjectFromAssetBundle> ObjectsToWait = new List<ObjectFromAssetBundle>();

        /// <summary>
        /// Counts bundle objects that have reported loaded and applied. StartingCoroutine waits
        /// until it reaches ObjectsToWait.Count.
        /// </summary>
        private int loadedObjects = 0;

        /// <summary>
        /// Objects passed to RegisterIsoObj before StartingCoroutine enables registration. They are
        /// replayed in order once it does.
        /// </summary>
        private List<IsoFieldObject> preRegisteredObjects = new List<IsoFieldObject>();

        [Header("Для рисования тайлов")]
        public IsoObject helperIsoObject;

        private static IsoFieldController instance;

        /// <summary>
        /// Set by InitializeTiles to twice the requested width; fieldH below is doubled the same
        /// way.
        /// </summary>
        private int fieldW;

        private int fieldH;

        /// <summary>
        /// True means the tile exists and nothing is placed on it. Indexed [x, y] with x below
        /// sizeH and y below sizeW. It stays all false until InitializeFreeCache runs at the end of
        /// startup.
        /// </summary>
        protected bool[,] freeTileCache;

        /// <summary>
        /// Gate checked by RegisterIsoObj. While false, registrations are only queued.
        /// </summary>
        private bool registrationAllowed = false;

        /// <summary>
        /// Reused buffer for GetRandomTileInRadius, allocated on first use and reset to -1 on every
        /// call. A value of -1 means the tile has not been visited yet.
        /// </summary>
        private int[,] dfsDistances = null;

        /// <summary>
        /// Shared work stack for GetRandomTileInRadius. Its loop drains it fully, so it is empty
        /// between calls.
        /// </summary>
        private Stack<TileLight> dfsStack = new Stack<TileLight>();

        /// <summary>
        /// Paired with yd, these give the four edge neighbours in order: (-1,0), (0,-1), (1,0),
        /// (0,1).
        /// </summary>
        private readonly static int[] xd = new int[] { -1, 0, 1, 0 };
        private readonly static int[] yd = new int[] { 0, -1, 0, 1 };

        /// <summary>
        /// Cap on live markers of each kind. Adding a third marker destroys the oldest one first.
        /// </summary>
        private const int MAX_POINTER_NUM = 2;
        private List<GameObject> positivePointers = new List<GameObject>();
        private List<GameObject> negativePointers = new List<GameObject>();

        [SerializeField]
        protected List<TileLight> serializedTilesLight;
        protected TileLight[,] tilesLight;

        private IsoField.RouteBuilder routeBuilder = null;

        private CameraController cameraController {
            get {
                return (CameraController)SceneComponentProvider.GetComponent(typeof(CameraController));
            }
        }

        /// <summary>
        /// Phases of the square-ring walk in GetTilesInradius. Each phase moves along one edge, and
        /// stop ends the loop.
        /// </summary>
        private enum FixedDirection {
            bot,
            right,
            top,
            left,
            stop,
        }

        /// <summary>
        /// Finds the controller in the scene on first access and caches it. It is looked up again
        /// only while the cache is null.
        /// </summary>
        public static IsoFieldController Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<IsoFieldController>();
                }
                return instance;
            }
        }

        protected static IsoIdleManager IdleManager
        {
            get
            {
                return SceneComponentProvider.GetComponent(typeof(IsoIdleManager)) as IsoIdleManager;
            }
        }

        private BaseQuestController questController {
            get
            {
                return (BaseQuestController)Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(BaseQuestController));
            }
        }

        public List<TileLight> SerializedTilesLight
        {
            get {
                return serializedTilesLight;
            }
        }

        public TileLight[,] TilesLight
        {
            get
            {
                return tilesLight;
            }
        }

        /// <summary>
        /// The iso coordinates are cast with (int), which truncates toward zero, so -0.5 maps to
        /// tile 0. Out-of-grid, missing or occupied tiles all fall back to a negative marker at the
        /// screen point.
        /// </summary>
        public void ClickTileOrNothing(Vector3 origin)
        {


            Vector3 isoCoords = IsoWorld.Instance.ScreenToIso((Vector2)origin);
            int x = (int)isoCoords.x;
            int y = (int)isoCoords.y;
            if (x < 0 || y < 0 || x >= tilesLight.GetLength(0) || y >= tilesLight.GetLength(1) ||
                tilesLight[x,y] == null || !IsFree(tilesLight[x, y]))
            {
                ClickNothing(origin);
            }
            else
            {
                tilesLight[x,y].OnReleaseShort();
            }
        }

        /// <summary>
        /// Keeps at most MAX_POINTER_NUM negative markers and drops the oldest first. The marker is
        /// placed at the given position with z forced to 0.
        /// </summary>
        public void ClickNothing(Vector3 origin)
        {
            if (negativePointerPrefab == null)
            {
                return;
            }

            if (negativePointers.Count == MAX_POINTER_NUM)
            {
                Destroy(negativePointers[0]);
                negativePointers.RemoveAt(0);
            }

            GameObject obj = Instantiate(negativePointerPrefab);
            negativePointers.Add(obj);

            Vector3 o = origin;
            o.z = 0;

            obj.transform.localScale = Vector3.one;
            obj.transform.position = o;
        }

        public void OnGoToClick(Vector3 pos)
        {
            if (wayPointerPrefab == null)
            {
                return;
            }
            // Drops markers already destroyed elsewhere, so they do not count against the cap.
            RemoveNulls(positivePointers);

            if (positivePointers.Count == MAX_POINTER_NUM)
            {
                Destroy(positivePointers[0]);
                positivePointers.RemoveAt(0);
            }

            GameObject obj = Instantiate(wayPointerPrefab);
            Vector3 o = pos;
            o.z = 0;
            obj.transform.localScale = Vector3.one;
            obj.transform.position = o;

            positivePointers.Add(obj);
        }

        /// <summary>
        /// Positions the marker through its IsoObject in grid coordinates instead of setting the
        /// world transform. The prefab therefore needs an IsoObject component.
        /// </summary>
        public void OnGoToClick(int x, int y)
        {
            if (wayPointerPrefab == null)
            {
                return;
            }

            if (positivePointers.Count == MAX_POINTER_NUM)
            {
                Destroy(positivePointers[0]);
                positivePointers.RemoveAt(0);
            }
			GameObject obj = Instantiate(wayPointerPrefab);
			obj.transform.localScale = Vector3.one;
			IsoObject isoObject= obj.GetComponent<IsoObject>();
			isoObject.position = new Vector3(x,y,0);
			positivePointers.Add(obj);

        }

        /// <summary>
        /// Returns null outside the grid. x is bounded by sizeH and y by sizeW, the same bounds the
        /// free cache uses.
        /// </summary>
        public TileLight GetTile (int x, int y) {
            if (x < 0 || y < 0 || x >= sizeH || y >= sizeW) {
                return null;
            }
            return tilesLight[x,y];
        }

        /// <summary>
        /// Rounds to the nearest cell and returns that tile if it exists. Otherwise it searches
        /// square rings of growing radius, up to 499, and returns the first tile of the first
        /// non-empty ring. It returns null if none is found.
        /// </summary>
        public override TileLight FindNearestTile(float fx, float fy)
        {
            int x = Mathf.RoundToInt(fx);
            int y = Mathf.RoundToInt(fy);
            TileLight resultTile = GetTile(x, y);
            if (resultTile != null)
            {
                return resultTile;
            }
            for (int rad = 1; rad < 500; rad++)
            {
                List<TileLight> tiles = GetTilesInradius(x, y, rad);
                if (tiles.Count > 0)
                {
                    return tiles[0];
                }
            }
            return null;
        }

        /// <summary>
        /// Collects existing tiles on the border of the square of half-size radius around (x, y),
        /// with the centre excluded when radius &gt; 0. The walk goes along the bottom edge, then
        /// up the right edge, back along the top edge and down the left edge. It ends by revisiting
        /// the start corner, which the HashSet absorbs. For example, radius 1 at (5,5) yields up to
        /// 8 tiles, from (4,4) to (6,6).
        /// </summary>
        public List<TileLight> GetTilesInradius(int x, int y, int radius)
        {
            List<TileLight> result = new List<TileLight>();
            HashSet<TileLight> tilesSet = new HashSet<TileLight>();
            FixedDirection dir = FixedDirection.bot;
            // Starts one step before the corner so the first bot step lands on (x - radius, y -
            // radius).
            int tx = x - radius - 1;
            int ty = y - radius;
            while (dir != FixedDirection.stop)
            {
                switch (dir)
                {
                    case FixedDirection.bot:
                        tx++;
                        if (tx > x + radius)
                        {
                            // Steps back onto the corner and switches direction without adding
                            // anything. This avoids both overshooting the edge and adding the
                            // corner twice.
                            tx--;
                            dir = FixedDirection.right;
                            continue;
                        }
                        break;
                    case FixedDirection.right:
                        ty++;
                        if (ty > y + radius)
                        {
                            ty--;
                            dir = FixedDirection.top;
                            continue;
                        }
                        break;
                    case FixedDirection.top:
                        tx--;
                        if (tx < x - radius)
                        {
                            tx++;
                            dir = FixedDirection.left;
                            continue;
                        }
                        break;
                    case FixedDirection.left:
                        ty--;
                        if (ty < y - radius)
                        {
                            dir = FixedDirection.stop;
                            continue;
                        }
                        break;
                }
                // Cells outside the array or without a tile are skipped, so near the field edge
                // the ring can be partial or empty.
                if (tx >= 0 && tx < tilesLight.GetLength(0) && ty >= 0 && ty < tilesLight.GetLength(1))
                {
                    TileLight tile = tilesLight[tx, ty];
                    if (tile != null)
                    {
                        tilesSet.Add(tile);
                    }
                }
            }
            result.AddRange(tilesSet);
            return result;
        }


        /// <summary>
        /// Created lazily on first access and then reused.
        /// </summary>
        public IsoField.RouteBuilder RouteBuilder
        {
            get {
                if (routeBuilder == null)
                {
                    routeBuilder = new IsoField.RouteBuilder(this);
                }
                return routeBuilder;
            }
        }


        /// <summary>
        /// Order matters here. The cache must exist before tiles are built and objects try to lock
        /// them. InitializeTiles sets TileLight's controller before any tile is used.
        /// </summary>
        protected void Awake()
        {
            Application.lowMemory += Application_lowMemory;
            BaseIsoFieldObject.SetIsoFieldController(this);
            IntializeFreeCacheBasic();
            InitializeTiles(sizeW, sizeH);
            OpenField(sizeW, sizeH);
        }


        /// <summary>
        /// Handler for Unity's low-memory event. It frees unreferenced assets, then forces a
        /// garbage collection.
        /// </summary>
        void Application_lowMemory()
        {
            Resources.UnloadUnusedAssets();
			System.GC.Collect();
        }

        protected override void Start()
        {
            StartCoroutine(StartingCoroutine());
        }

        IEnumerator UnloadAssetsCoroutine()
        {
            while (true)
            {
                yield return new WaitForSeconds(5.0f);
                Application_lowMemory();
                Debug.LogError("UNLOADING UNUSDED ASSETS");
            }
        }

        IEnumerator StartingCoroutine()
        {
            DebugConsole.Log("IsoFieldController::StartingCoroutine");
            // Saving stays locked for the whole startup sequence and is unlocked only after the
            // free cache is built.
            IsoSaveManager.Instance.SaveLocked = true;
            registrationAllowed = true;
            foreach (IsoFieldObject o in preRegisteredObjects) {
                RegisterIsoObj(o);
            }
            DebugConsole.Log("IsoFieldController::preRegisteredObjects ok");

            // Polls every frame until each bundle object registered through
            // RegisterObjectFromBundle has fired its loaded callback.
            while (loadedObjects < ObjectsToWait.Count) {
                yield return null;
            }
            DebugConsole.Log("IsoFieldController::ObjectsToWait ok");

            LoadFieldObjects();
            DebugConsole.Log("IsoFieldController::LoadFieldObjects ok");

            yield return IsoObjectPatcher.Patch(objectByName);
            DebugConsole.Log("IsoFieldController::Patch ok");

            yield return WaitForBuildingObjectsToLoad();
            DebugConsole.Log("IsoFieldController::WaitForBuildingObjectsToLoad ok");

            yield return WaitForIsoAlivesInit();
            DebugConsole.Log("IsoFieldController::WaitForIsoAlivesInit ok");

            // Marks every existing tile that reports nothing placed as free. Before this point the
            // cache is all false.
            InitializeFreeCache();
            IsoSaveManager.Instance.SaveLocked = false;
            Initialized = true;

            // Starts the five-minute real-time loop that saves live characters.
            StartCoroutine(IsoAliveUDUpdateCoroutine());
        }

        /// <summary>
        /// Yields at least one frame even when all characters are already loaded. It keeps yielding
        /// until every entry in someObjects reports IsLoaded.
        /// </summary>
        private IEnumerator WaitForIsoAlivesInit() {
            bool shoudWait = true;
            while (shoudWait) {
                shoudWait = false;
                for (int i = someObjects.Count - 1; i >= 0; i--) {
                    if (!someObjects[i].IsLoaded) {
                        shoudWait = true;
                        break;
                    }
                }
                yield return null;
            }
        }

        /// <summary>
        /// Snapshots the static objects that are loading their building at the start. It then drops
        /// them from the list as they finish, checking once per frame.
        /// </summary>
        IEnumerator WaitForBuildingObjectsToLoad()
        {
            List<AbstractIsoStaticObject> objectsToWaitForLoading = new List<AbstractIsoStaticObject>();
            foreach (KeyValuePair<string, IsoFieldObject> entry in objectByName)
            {
                if (entry.Value is AbstractIsoStaticObject && (entry.Value as AbstractIsoStaticObject).IsBuildingObjectLoading)
                {
                    objectsToWaitForLoading.Add((entry.Value as AbstractIsoStaticObject));
                }
            }
            while (objectsToWaitForLoading.Count > 0)
            {
                yield return null;
                for (int i = objectsToWaitForLoading.Count - 1; i >= 0; i--)
                {
                    if (!objectsToWaitForLoading[i].IsBuildingObjectLoading)
                    {
                        objectsToWaitForLoading.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Iterates backwards so RemoveAt does not shift entries that are still to be checked.
        /// </summary>
        private static void RemoveNulls(List<GameObject> list)
        {
            for(int i = list.Count - 1; i >= 0; --i)
            {
                if (list[i] == null)
                {
                    list.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Static objects with UnloadingLocked set are never touched. Every other one loads its
        /// main state when visible within the radius, and otherwise unloads its unused states.
        /// </summary>
        public void OnCameraPosChanged (float radius, Vector3 pos) {
            foreach (IsoFieldObject o in objectByName.Values) {
                AbstractIsoStaticObject staticObj = o as AbstractIsoStaticObject;
                if (staticObj != null && staticObj.UnloadingLocked == false) {
                    if (staticObj.isVisibleByMainCamera(pos, radius)) {
                        staticObj.LoadMainState();
                    } else {
                        staticObj.UnloadUselessStates(true);
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribes after the first call, so each registered object adds one to the counter per
        /// subscription.
        /// </summary>
        private void OnObjectFromAssetBundleLoaded (ObjectFromAssetBundle obj) {
            loadedObjects++;
            obj.OnObjectLoadedAndApplyed -= OnObjectFromAssetBundleLoaded;
        }

        /// <summary>
        /// Fills the cache with false. Nothing counts as free until InitializeFreeCache runs.
        /// </summary>
        private void IntializeFreeCacheBasic () {
            freeTileCache = new bool[sizeH, sizeW];
            for (int i = 0; i < sizeH; i++) {
                for (int j = 0; j < sizeW; j++) {
                    freeTileCache[i, j] = false;
                }
            }
        }

        private void InitializeFreeCache () {
            for (int i = 0; i < sizeH; i++) {
                for (int j = 0; j < sizeW; j++) {
                    if (tilesLight[i, j] != null && tilesLight[i, j].AnythingPlaced == false) {
                        freeTileCache[i, j] = true;
                    }
                }
            }
        }

        private void OpenField(int w, int h)
        {
            MakeActiveQuests();
        }

        /// <summary>
        /// Sizes the tile array at double both dimensions. Each serialized tile is stored at its
        /// own (x, y), and grid cells without a serialized tile stay null.
        /// </summary>
        private void InitializeTiles (int w, int h) {
            h *= 2;
            w *= 2;
            fieldH = h;
            fieldW = w;
            TileLight.SetIsoFieldController(this);
            tilesLight = new TileLight[h, w];
            for (int i = 0; i < serializedTilesLight.Count; i++) {
                TileLight tl = serializedTilesLight[i];
                int x = tl.x;
                int y = tl.y;
                tilesLight[x, y] = serializedTilesLight[i];
            }
        }

        /// <summary>
        /// Snaps the object's iso position to whole cells. Live characters always go into
        /// someObjects, but only those with a non-empty, unique name enter objectByName and the
        /// idle manager; duplicates are logged. Any other object gets the state-change handler when
        /// it is a static object and is then placed on the field.
        /// </summary>
        public void RegisterIsoObj(IsoFieldObject curObj)
        {
            if (!registrationAllowed) {
                preRegisteredObjects.Add(curObj);
                return;
            }
            IsoObject iso = curObj.isoObject;
            if (iso != null) {
                iso.positionX = Mathf.RoundToInt(iso.positionX);
                iso.positionY = Mathf.RoundToInt(iso.positionY);
            }
            IsoAlive isoAliveObj = curObj as IsoAlive;
            if (isoAliveObj != null)
            {
                someObjects.Add(isoAliveObj);
                if (!string.IsNullOrEmpty(isoAliveObj.Name))
                {
                    if (!objectByName.ContainsKey(isoAliveObj.Name))
                    {
                        objectByName[isoAliveObj.Name] = isoAliveObj;

                        if (IdleManager != null)
                        {
                            IdleManager.RegisterCharacter(isoAliveObj);
                        }
                    }
                    else
                    {
                        DebugConsole.Log("already has object with such name " + isoAliveObj.Name, LogType.Error, true);
                    }

                }
                else
                {
                    DebugConsole.Log("isoAliveObj.Name is null or empty " + isoAliveObj, LogType.Error, onlyUnityConsole: true);
                }
            }
            else
            {
                AbstractIsoStaticObject isoStatic = curObj as AbstractIsoStaticObject;
                if (isoStatic != null) {
                    isoStatic.OnStateChanged += OnIsoStaticStateChanged;
                }
                AddIsoOnField(curObj);
            }
        }

        public void RegisterIdleObject(global::Lobby.IsoIdleObject idleObject)
        {
            if (IdleManager != null)
            {
                IdleManager.RegisterIdleObject(idleObject);
            }
        }

        /// <summary>
        /// Reacts only when the occupyTiles flag differs between the two states. The object then
        /// locks or frees its tiles according to its current OccupyTiles value.
        /// </summary>
        private void OnIsoStaticStateChanged (StateOfISO previousState, StateOfISO newState, AbstractIsoStaticObject isoStatic) {
            if (isoStatic.isoObject == null || previousState.occupyTiles == newState.occupyTiles) {
                return;
            }
            if (isoStatic.OccupyTiles) {
                PlaceIsoObject(isoStatic);
            } else {
                FreeTilesFromIsoObject(isoStatic);
            }
        }

        /// <summary>
        /// Unhooks the low-memory handler and the state handlers of static objects listed in
        /// objectByName.
        /// </summary>
        void OnDestroy () {
            Application.lowMemory -= Application_lowMemory;
            foreach (IsoFieldObject o in objectByName.Values) {
                AbstractIsoStaticObject isoStatic = o as AbstractIsoStaticObject;
                if (isoStatic != null) {
                    isoStatic.OnStateChanged -= OnIsoStaticStateChanged;
                }
            }
        }

        /// <summary>
        /// Saves live characters every 300 real-time seconds, so Time.timeScale does not affect it.
        /// </summary>
        IEnumerator IsoAliveUDUpdateCoroutine () {
            while (true) {
                yield return new WaitForSecondsRealtime(300);
                SaveIsoAlives();
            }
        }

        /// <summary>
        /// Matches each IsoModel from the model manager to a registered object by name and
        /// initializes it. Models without a matching object are ignored.
        /// </summary>
        protected virtual void LoadFieldObjects()
        {
            List<GEModel> models = GEM.getModelManager().getModels(typeof(IsoModel));
            foreach (GEModel model in models)
            {
                string Name = model.Name;
                if (objectByName.ContainsKey(Name))
                {
                    objectByName[Name].Init((IsoModel)model);
                }
            }
        }

        protected virtual void MakeActiveQuests () {
            questController.MakeActivActions();
        }

        /// <summary>
        /// Position overloads round the object's position to the nearest cell before checking its
        /// footprint.
        /// </summary>
        public bool IsFree(IsoObject o)
        {
            return IsFree(Mathf.RoundToInt(o.positionX), Mathf.RoundToInt(o.positionY), o);
        }

        public bool IsFree(IsoFieldObject o)
        {
            var iso = o.isoObject;
            return IsFree(Mathf.RoundToInt(iso.positionX), Mathf.RoundToInt(iso.positionY), iso);
        }

        public bool IsFree(int x, int y, IsoFieldObject o)
        {
            var iso = o.isoObject;
            return IsFree(x, y, iso);
        }

        /// <summary>
        /// Checks every cell of the footprint, starting at (x, y) and extending sizeX by sizeY. Any
        /// cell off the grid or not free makes the result false. The small epsilon keeps a size
        /// stored as 2.9999999 from truncating to 2. For example, a 2 by 3 object at (4,5) checks x
        /// 4 to 5 and y 5 to 7.
        /// </summary>
        public bool IsFree(int x, int y, IsoObject o)
        {
            var W = (int)(o.sizeX + 0.000001);
            var H = (int)(o.sizeY + 0.000001);
            for (var k = 0; k < W; ++k)
            {
                for (var j = 0; j < H; ++j)
                {
                    if (x + k >= sizeH || (y + j) >= sizeW 
                        || x + k < 0 || y + j < 0 || freeTileCache[x + k, y + j] == false)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Uses only the cache, so it returns false for every tile until startup has built the free
        /// cache.
        /// </summary>
        public bool IsFree(TileLight tile)
        {
            if (tile.x >= sizeH || (tile.y) >= sizeW || tile.x < 0 || tile.y < 0 || freeTileCache[tile.x, tile.y] == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The first object registered under a name keeps it. The object is placed on the field
        /// even when its name is missing or already taken.
        /// </summary>
        public void AddIsoOnField(IsoFieldObject isoFieldObject)
        {
            if (!string.IsNullOrEmpty(isoFieldObject.Name))
            {
                if (!objectByName.ContainsKey(isoFieldObject.Name))
                {
                    objectByName[isoFieldObject.Name] = isoFieldObject;
                }
            }
            else
            {
                Debug.LogError("isoFieldObject.Name is null or empty");
            }
            PlaceIsoObject(isoFieldObject);
        }

        /// <summary>
        /// Objects whose OccupyTiles is false leave the grid untouched.
        /// </summary>
        public void PlaceIsoObject(IsoFieldObject isoFieldObject)
        {
            if (!isoFieldObject.OccupyTiles)
            {
                return;
            }
            PlaceIsoObject(isoFieldObject.isoObject);
        }

        /// <summary>
        /// Adds a lock to every existing tile under the rounded footprint and skips cells off the
        /// grid. A cell is marked not free when its tile reports something placed after the lock.
        /// </summary>
        public void PlaceIsoObject(IsoObject isoObject)
        {
            if (isoObject == null)
            {
                return;
            }

            var x = Mathf.RoundToInt(isoObject.positionX);
            var y = Mathf.RoundToInt(isoObject.positionY);

            for (var k = 0; k < isoObject.sizeX; ++k)
            {
                for (var j = 0; j < isoObject.sizeY; ++j)
                {
                    if (x + k < 0 || x + k >= sizeH || y + j < 0 || y + j >= sizeW)
                        continue;

                    if (tilesLight[x + k, y + j] != null) {
                        tilesLight[x + k, y + j].AddLock();
                        if (freeTileCache != null && tilesLight[x + k, y + j].AnythingPlaced == true) {
                            freeTileCache[x + k, y + j] = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns early while the object still occupies tiles. Release happens only once
        /// OccupyTiles is false, as in a state change to a non-occupying state.
        /// </summary>
        public void FreeTilesFromIsoObject(IsoFieldObject isoFieldObject)
        {
            if (isoFieldObject.OccupyTiles)
            {
                return;
            }
            FreeTilesFromIsoObject(isoFieldObject.isoObject);
        }

        /// <summary>
        /// Releases one lock per covered tile. A cell becomes free again only when its tile reports
        /// nothing placed, so a tile under two objects stays occupied until both release it.
        /// </summary>
        public void FreeTilesFromIsoObject(IsoObject isoObject)
        {
            var x = Mathf.RoundToInt(isoObject.positionX);
            var y = Mathf.RoundToInt(isoObject.positionY);

            for (var k = 0; k < isoObject.sizeX; ++k)
            {
                for (var j = 0; j < isoObject.sizeY; ++j)
                {
                    if (x + k < 0 || x + k >= sizeH || y + j < 0 || y + j >= sizeW)
                        continue;

                    if (tilesLight[x + k, y + j] != null)
                    {
                        tilesLight[x + k, y + j].ReleaseLock();
                        if (freeTileCache != null && tilesLight[x + k, y + j].AnythingPlaced == false) {
                            freeTileCache[x + k, y + j] = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Destroys every live character and the tile container, then runs OpenField, which
        /// activates quests again.
        /// </summary>
        public void RecreateField(int w, int h)
        {
            if (someObjects != null)
                for(var i=0;i<someObjects.Count;++i)
                    Destroy(someObjects[i].gameObject);
            Destroy(tileContainer);
            OpenField(w, h);
        }

        /// <summary>
        /// Runs a stack-based search from the start tile over existing, free, edge-connected tiles.
        /// It returns a uniformly random tile whose Manhattan distance from the start is between
        /// rMin and rMax, or null if there is none. Distance is measured straight from the start,
        /// not along the path. For example, from (10,10) with rMin 2 and rMax 3, (12,11) at
        /// distance 3 qualifies, while (13,11) at distance 4 is recorded but not expanded.
        /// </summary>
        public TileLight GetRandomTileInRadius(int xFrom, int yFrom, int rMin, int rMax) {
            if (xFrom < 0 || yFrom < 0 || xFrom >= sizeH || yFrom >= sizeW) {
                return null;
            }
            List<TileLight> resultTiles = new List<TileLight>();
            if (dfsDistances == null) {
                dfsDistances = new int[sizeH, sizeW];
            }
            for (int i = 0; i < sizeH; i++) {
                for (int j = 0; j < sizeW; j++) {
                    dfsDistances[i, j] = -1;
                }
            }
            // The start tile is not checked for freeness. It can be returned itself when rMin is
            // 0.
            dfsStack.Push(tilesLight[xFrom, yFrom]);
            while (dfsStack.Count > 0) {
                TileLight curTile = dfsStack.Pop();
                if (curTile == null) {
                    continue;
                }
                int distance = Mathf.Abs(curTile.x - xFrom) + Mathf.Abs(curTile.y - yFrom);
                dfsDistances[curTile.x, curTile.y] = distance;
                if (distance > rMax) {
                    continue;
                }
                if (distance >= rMin) {
                    resultTiles.Add(curTile);
                }
                for (int i = 0; i < 4; i++) {
                    int nextX = curTile.x + xd[i];
                    int nextY = curTile.y + yd[i];
                    // A neighbour is skipped when it is off the grid, has no tile, is occupied, or
                    // has already been popped. Tiles are marked only when popped.
                    if (nextX < 0 || nextY < 0 || nextX >= sizeH || nextY >= sizeW
                        || tilesLight[nextX, nextY] == null || freeTileCache != null && freeTileCache[nextX, nextY] == false
                        || dfsDistances[nextX, nextY] >= 0) {
                        continue;
                    }
                    dfsStack.Push(tilesLight[nextX, nextY]);
                }
            }
            if (resultTiles.Count == 0) {
                return null;
            }
            return resultTiles[UnityEngine.Random.Range(0, resultTiles.Count)];
        }

        /// <summary>
        /// A null lookup result reaches the static overload, which returns false.
        /// </summary>
        public bool ChangeIsoStaticObjectState(string objName, string state)
        {
            IsoFieldObject o = GetIsoFieldObjectByName(objName);

            AbstractIsoStaticObject obj = (AbstractIsoStaticObject)o;

            return ChangeIsoStaticObjectState(obj, state);
        }

        /// <summary>
        /// Returns false when the object is null or refuses the state name. A successful change
        /// immediately requests a save of the object.
        /// </summary>
        public static bool ChangeIsoStaticObjectState(AbstractIsoStaticObject obj, string state)
        {
            if (obj == null)
            {
                return false;
            }

            if (!obj.SetStateByName(state, true))
            {
                return false;
            }

            IsoSaveManager.Instance.RequestObjectSaving(obj, true);

            return true;
        }

        public static bool ChangeIsoStaticObjectState(AbstractIsoStaticObject obj, int stateInd)
        {
            if (obj == null)
            {
                return false;
            }

            if (!obj.SetStateByInd(stateInd, true))
            {
                return false;
            }

            IsoSaveManager.Instance.RequestObjectSaving(obj, true);

            return true;
        }

        /// <summary>
        /// Switches the named static object to its BuildingStateInd state. It returns false for an
        /// empty name, an unknown object or a refused state.
        /// </summary>
        public bool FinalizeIsoObjectBuild(string objectName)
        {
            if (string.IsNullOrEmpty(objectName)) {
                return false;
            }
            AbstractIsoStaticObject staticObj = GetIsoFieldObjectByName(objectName) as AbstractIsoStaticObject;
            if (staticObj == null) {
                return false;
            }
            return ChangeIsoStaticObjectState(staticObj, staticObj.BuildingStateInd);
        }

        /// <summary>
        /// Wraps the caller's callback so the save request always follows it. Returns whatever
        /// StartBuilding reports.
        /// </summary>
        public static bool BuildIsoStaticState(AbstractIsoStaticObject obj, string state, float overrideDuration, Action<AbstractIsoStaticObject> onBuildStarted) {
            if (!obj.StartBuilding(state, overrideDuration, (AbstractIsoStaticObject o) => {
                OnBuildStarted(o, onBuildStarted);
            })) {
                return false;
            }
            return true;
        }

        private static void OnBuildStarted(AbstractIsoStaticObject obj, Action<AbstractIsoStaticObject> onBuildStarted) {
            onBuildStarted(obj);
            IsoSaveManager.Instance.RequestObjectSaving(obj, true);
        }

        /// <summary>
        /// Applies the building state to the object's top parent, not to the object itself. It then
        /// notifies the game event manager with an IsoActionEvent of type BuildCompleted carrying
        /// the top parent's name.
        /// </summary>
        public static void OnIsoStaticBuildingCompleted(IsoStaticObject obj) {
            AbstractIsoStaticObject topParent = obj.TopParent;
            ChangeIsoStaticObjectState(topParent, obj.BuildingStateInd);
            GameEventsArgs args = new GameEventsArgs(null);
            args.SetArg("Type", "IsoActionEvent");
            args.SetArg("IsoActionEventType", "BuildCompleted");
            args.SetArg("IsoObjectName", topParent.Name);
            GameEventManager gm = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));
            gm.Notify(gm.RegisterGameEvent("IsoActionEvent"), args, false);
        }

        private static bool ContainsInJSONArray(JSONArray array, string key)
        {
            foreach (var val in array)
            {
                if (val.ToString() == key)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each registration raises the count StartingCoroutine waits for. Objects registered after
        /// that wait has ended no longer delay startup.
        /// </summary>
        public void RegisterObjectFromBundle(ObjectFromAssetBundle obj)
        {
            ObjectsToWait.Add(obj);
            obj.OnObjectLoadedAndApplyed += OnObjectFromAssetBundleLoaded;
        }

        public bool HasTile(int tx, int ty) {
            return IndexOfTile(tx, ty) != -1;
        }

        /// <summary>
        /// Linear search of the serialized list. Returns -1 when no tile has these coordinates.
        /// </summary>
        public int IndexOfTile(int tx, int ty) {
            return serializedTilesLight.FindIndex(t => t.x == tx && t.y == ty);
        }

        /// <summary>
        /// Refuses duplicates by coordinates. The new tile is only appended to the serialized list;
        /// the grid array is rebuilt from that list only in InitializeTiles.
        /// </summary>
        public bool AddTile(TileLight tile) {
            if (HasTile(tile.x, tile.y)) {
                return false;
            }
            serializedTilesLight.Add(tile);
            return true;
        }
    }
}
