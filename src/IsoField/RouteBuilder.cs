/*
 * Finds walking routes for an object across the iso field grid. BuildRoute runs a breadth-first
 * search over eight neighbours, using reusable distance, direction and predecessor grids sized to
 * the field. It then walks the predecessors back from a chosen end tile, straightens the path by
 * line-of-sight checks and drops consecutive repeats. BuildRouteToPossibleVicinity routes to the
 * free tile beside a target that lies in an angle range and has the shortest route. Every
 * BuildRoute call overwrites the shared grids and queue.
 */
using System.Collections.Generic;
using Assets.Scripts.Lobby;
using IsoTools;
using UnityEngine;

namespace IsoField {
	public class RouteBuilder {
		private IsoFieldController field;

		private float[,] distanceTo;

		private int[,] comeWithDirection;

		private TileLight[,] prevTile;

		private Queue<TileLight> tileQueue = new Queue<TileLight>();

		private int[] tx;
		private int[] ty;

		public RouteBuilder(IsoFieldController field) {
			this.field = field;
			distanceTo = new float[field.sizeH, field.sizeW];
			comeWithDirection = new int[field.sizeH, field.sizeW];
			prevTile = new TileLight[field.sizeH, field.sizeW];
		}

		public List<TileLight> BuildRouteToPossibleVicinity(IsoObject obj, TileLight startT, TileLight currentTarget, float minAngle, float maxAngle) {
			List<TileLight> possibleVicinity = GetPossibleVicinity(currentTarget);
			List<TileLight> possibleTiles = SelectTilesWithPossibleAngle(currentTarget, possibleVicinity, minAngle, maxAngle);
			float minDist = 2e9f;
			TileLight finishTile = null;
			BuildRoute(obj, startT, possibleTiles[(int) Random.Range(0.01f, possibleTiles.Count - 0.1f)]);
			// Each candidate is scored by the Euclidean length of its polyline; for example, (0,0)
			// -> (3,4) -> (3,5) scores 5 + 1 = 6. Only the winning tile is kept, so its route is
			// built once more at the end.
			foreach (TileLight tileLight in possibleTiles) {
				List<TileLight> route = BuildRoute(obj, startT, tileLight);
				float dist = 0;
				for (int i = 0; i < route.Count - 1; i++) {
					dist += (new Vector2(route[i + 1].x, route[i + 1].y) -
					         new Vector2(route[i].x, route[i].y)).magnitude;
				}

				if (dist < minDist) {
					minDist = dist;
					finishTile = tileLight;
				}
			}

			return BuildRoute(obj, startT, finishTile);
		}

		public List<TileLight> BuildRoute(IsoObject obj, TileLight startT, TileLight currentTarget = null) {
			int[] dirx = {-1, -1, -1, 0, 0, 1, 1, 1};
			int[] diry = {-1, 0, 1, -1, 1, -1, 0, 1};
			List<TileLight> route = new List<TileLight>();
			for (int i = 0; i < field.sizeH; i++) {
				for (int j = 0; j < field.sizeW; j++) {
					// 1e9 marks an unreached tile; later tests treat any distance up to 1e8 as
					// reached.
					distanceTo[i, j] = 1.0E9f;
					comeWithDirection[i, j] = -1;
					prevTile[i, j] = null;
				}
			}

			if (startT.x < 0 || startT.y < 0 || startT.x >= field.sizeH || startT.y >= field.sizeW) {
				return route;
			}

			tileQueue.Clear();
			TileLight tl = null;
			tileQueue.Enqueue(startT);
			distanceTo[startT.x, startT.y] = 0;
			while (tileQueue.Count > 0) {
				tl = tileQueue.Dequeue();
				if (tl.x < 0 || tl.y < 0 || tl.x >= field.sizeH || tl.y >= field.sizeW) {
					return route;
				}

				int startDirection = -1;
				// A reached tile scans from the direction it was entered by. The start tile looks
				// toward the target by the sign of each coordinate difference: start (2,2) and
				// target (5,2) give (1,0), index 6. With no target, or a target on the start tile,
				// a random direction is used.
				if (comeWithDirection[tl.x, tl.y] != -1) {
					startDirection = comeWithDirection[tl.x, tl.y];
				}
				else if (currentTarget != null) {
					int newX = (currentTarget.x - startT.x) / ((currentTarget.x - startT.x == 0) ? 1 : Mathf.Abs(currentTarget.x - startT.x));
					int newY = (currentTarget.y - startT.y) / ((currentTarget.y - startT.y == 0) ? 1 : Mathf.Abs(currentTarget.y - startT.y));
					for (int i = 0; i < dirx.Length; i++) {
						if (dirx[i] == newX && diry[i] == newY) {
							startDirection = i;
							break;
						}
					}
				}

				float tileDistance = distanceTo[tl.x, tl.y];
				var tlx = tl.x;
				var tly = tl.y;
				int count = dirx.Length;
				int dir = Random.Range(0, count);
				if (startDirection > -1) {
					dir = startDirection;
				} else {
					startDirection = dir;
				}

				// Visits all eight directions once, starting at startDirection and wrapping modulo
				// 8. The order decides which predecessor a tile gets when several reach it at the
				// same step count.
				for (bool isFirstIteration = true; dir != startDirection || isFirstIteration; dir = (dir + 1) % count) {
					isFirstIteration = false;
					int x = tlx + dirx[dir];
					int y = tly + diry[dir];
					if (x < 0 || x >= field.sizeH || y < 0 || y >= field.sizeW ||
					    !field.IsFree(x, y, obj)) continue;
					// A diagonal step is refused if either orthogonal tile it passes between must
					// be in the route, so the search cannot cut past such tiles.
					if (dirx[dir] != 0 && diry[dir] != 0) {
						TileLight link1 = field.TilesLight[x, tly];
						if (link1 != null && link1.MustBeInRoute) {
							continue;
						}

						link1 = field.TilesLight[tlx, y];
						if (link1 != null && link1.MustBeInRoute) {
							continue;
						}
					}

					TileLight t = field.TilesLight[x, y];
					if (distanceTo[x, y] <= 1.0E8) {
						continue;
					}

					// Each step costs 1, diagonal or not, so distances count steps.
					distanceTo[x, y] = tileDistance + 1;
					tileQueue.Enqueue(t);
					prevTile[x, y] = tl;
					comeWithDirection[x, y] = dir;
				}
			}

			// With a target, the end is the reached tile nearest the target's iso position by
			// Manhattan distance; on ties, the strict comparison keeps the first one found.
			if (currentTarget != null) {
				float minDist = 2e9f;
				for (int i = 0; i < field.sizeH; i++) {
					for (int j = 0; j < field.sizeW; j++) {
						if (distanceTo[i, j] <= 1.0E8) {
							TileLight t = field.GetTile(i, j);
							if (t == null) {
								continue;
							}

							float tileDist = System.Math.Abs(i - currentTarget.IsoPositionX) + System.Math.Abs(j - currentTarget.IsoPositionY);
							if (tileDist < minDist) {
								tl = t;
								minDist = tileDist;
							}
						}
					}
				}
			}
			else {
				// Without a target, the end is a random reachable tile more than five steps away;
				// if there is none, the route is empty.
				Dictionary<TileLight, float> tileDistanceByTile = new Dictionary<TileLight, float>();
				for (int i = 0; i < field.sizeH; i++) {
					for (int j = 0; j < field.sizeW; j++) {
						if (distanceTo[i, j] <= 1.0E8) {
							TileLight t = field.GetTile(i, j);
							if (t == null) {
								continue;
							}

							if (!(distanceTo[i, j] > 5f)) {
								continue;
							}

							tileDistanceByTile.Add(t, distanceTo[i, j]);
						}
					}
				}

				TileLight[] array = System.Linq.Enumerable.ToArray(tileDistanceByTile.Keys);
				if (array.Length == 0) {
					return route;
				}

				tl = array[Random.Range(0, array.Length)];
			}
			if (tl != null) {
				route.Add(tl);
				// The start tile has no predecessor, so the walk stops there, and the reversed
				// list runs from start to end.
				while (prevTile[tl.x, tl.y] != null) {
					tl = prevTile[tl.x, tl.y];
					route.Add(tl);
					if (tl.x < 0 || tl.x >= field.sizeH || tl.y < 0 || tl.y >= field.sizeW) {
						break;
					}
				}
				route.Reverse();
			}

			route = SmoothRoute(obj, route);
			return RemoveDuplications(route);
		}
		
		private List<TileLight> SmoothRoute(IsoObject obj, List<TileLight> route) {
			if (route.Count == 0) {
				return route;
			}

			List<TileLight> smoothedRoute = new List<TileLight>();
			smoothedRoute.Add(route[0]);
			int i = 0;
			while (i < route.Count - 1) {
				int j;
				// From route[i] the span grows while the tile just passed is not required and the
				// line to route[j] is free; then route[j-1] is added. A required tile ends the
				// span at itself, so it is kept. Example: A,B,C,D all visible gives D, then the
				// tail loop adds D again.
				for (j = i + 2; j < route.Count && !route[j - 1].MustBeInRoute && Visible(obj, route[i], route[j]); ++j) {
				}

				smoothedRoute.Add(route[j - 1]);
				i = j - 1;
			}

			for (; i < route.Count; i++) {
				smoothedRoute.Add(route[i]);
			}

			return smoothedRoute;
		}

		private List<TileLight> RemoveDuplications(List<TileLight> route) {
			List<TileLight> filteredRoute = new List<TileLight>();
			for (var i = 0; i < route.Count - 1; i++) {
				if (route[i] != route[i + 1]) {
					filteredRoute.Add(route[i]);
				}
			}

			filteredRoute.Add(route[route.Count - 1]);
			return filteredRoute;
		}
		
		private bool Visible(IsoObject obj, TileLight tile1, TileLight tile2) {
			int count = System.Math.Abs(tile1.x - tile2.x) + System.Math.Abs(tile1.y - tile2.y) + 2;
			// Each buffer is replaced, at twice the size, only when shorter than the Manhattan
			// distance plus 2.
			if (tx == null || tx.Length < count) {
				tx = new int[count * 2];
			}
			
			if (ty == null || ty.Length < count) {
				ty = new int[count * 2];
			}
			// Fill returns how many cells it wrote; the line is clear only if all of them are free
			// for obj.
			count = Bresenham2D.Fill(tile1, tile2, tx, ty);
			for (var i = 0; i < count; ++i) {
				if (!field.IsFree(tx[i], ty[i], obj)) {
					return false;
				}
			}

			return true;
		}
		
		private List<TileLight> GetPossibleVicinity(TileLight tile) {
			List<TileLight> possibleVicinity = new List<TileLight>();
			for (int i = -1; i < 2; i++) {
				for (int j = -1; j < 2; j++) {
					if (i == 0 & j == 0) {
						continue;
					}

					TileLight tileLight = field.GetTile(tile.x + i, tile.y + j);
					if (tileLight != null && field.IsFree(tileLight)) {
						possibleVicinity.Add(tileLight);
					}
				}
			}

			return possibleVicinity;
		}

		private List<TileLight> SelectTilesWithPossibleAngle(TileLight lookAt, List<TileLight> possibleVicinity, float minAngle, float maxAngle) {
			List<TileLight> possibleTiles = new List<TileLight>();
			var meanAngle = (minAngle + maxAngle) / 2;
			var diffAngle = meanAngle - minAngle;
			foreach (TileLight tileLight in possibleVicinity) {
				float angle = ToDegrees(Mathf.Atan2((float) (lookAt.y - tileLight.y),
					(float) (lookAt.x - tileLight.x)));
				// Angle of the vector from candidate to lookAt, in degrees. DeltaAngle wraps at
				// 360. Example: min 0 and max 90 give mean 45 and half-width 45; a tile one step
				// lower in x gives 0 and is kept at the edge.
				if (Mathf.Abs(Mathf.DeltaAngle(angle, meanAngle)) <= diffAngle) {
					possibleTiles.Add(tileLight);
				}
			}

			return possibleTiles;
		}

		private float ToDegrees(float arg) {
			return 180f * arg / Mathf.PI;
		}
	}
}
