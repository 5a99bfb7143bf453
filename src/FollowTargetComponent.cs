using UnityEngine;

/// <summary>
/// Positions this object on its own camera at the screen spot of a target seen by another camera,
/// optionally clamped inside a margin.
/// </summary>
public class FollowTargetComponent : MonoBehaviour
{
	//Цель слежения, если равно null - следит за followPosition
	public Transform followTarget;
	//Координаты слежения, игнорятся если followTarget не null.
	public Vector3 followPosition;
	//Если <code> true </code>, текущий объект не будет заходить за границу экрана. Если <code> false </code> - текущий объект будет на том же месте экрана где и цель слежения, независимо от того, на экране она или нет.
	public bool stayOnScreen;
	//Задаёт размер окошечка невидимости для текущего объекта, если <code> false </code> координаты маржина задаются в пикселах, иначе - фракция от размера экрана.
	public bool marginIsScreenFraction;
	//Координаты левого нижнего угла прямоугольника невидимости.
	public Vector2 marginLeftBottom;	
	//Координаты правого верхнего угла прямоугольника невидимости.
	public Vector2 marginRightTop;

	//Камера, снимающая цель слежения.
	private Camera targetCamera;
	//Камера, снимающая текущий объект.
	private Camera thisCamera;

	public void SetFollowTarget(Transform followTarget) {
		this.followTarget = followTarget;
		// Cameras are found by layer, so they must be looked up again when the target changes.
		Init();
	}

	public void SetFollowPosition(Vector3 followPosition) {
		this.followPosition = followPosition;
		this.followTarget = null;
		Init();
	}

	void Awake() {
		Init();
	}

	private void Init() {
		thisCamera = NGUITools.FindCameraForLayer(gameObject.layer);
		targetCamera = (followTarget != null) ? NGUITools.FindCameraForLayer(followTarget.gameObject.layer) : thisCamera;
	}

	void Update () {
		DoFollow();
	}	

	private void DoFollow() {

		if (followTarget != null)
			followPosition = followTarget.position;

		// Viewport coordinates are shared between the cameras, which is what lets the target
		// camera map into this one.
		Vector2 newViewportPos = targetCamera.WorldToViewportPoint(followPosition);

		// Перевели координаты с камеры цели в юнитскую систему координат, в которой задается марджин в пикселах или доля от размера экрана(при игнорировании размеров экрана системы координат совпадают)
		newViewportPos = thisCamera.ViewportToWorldPoint(newViewportPos);

		if (!stayOnScreen) {
			transform.position = new Vector3(newViewportPos.x, newViewportPos.y, transform.position.z);
			return;
		}

		// Левый низ экрана в координатах юнитской системы
		Vector2 leftBottom = thisCamera.ViewportToWorldPoint(Vector2.zero);
		// Правый верх экрана в координатах юнитской системы
		Vector2 rightTop = thisCamera.ViewportToWorldPoint(Vector2.one);

		// Fraction margins scale with screen size: a 0.1 left margin on a 20-unit-wide view moves
		// the left edge in by 2 units.
		if (marginIsScreenFraction) {
			float screenWidth = rightTop.x - leftBottom.x;
			float screenHeight = rightTop.y - leftBottom.y;

			leftBottom.x += marginLeftBottom.x * screenWidth;
			leftBottom.y += marginLeftBottom.y * screenHeight;
			rightTop.x -= marginRightTop.x * screenWidth;
			rightTop.y -= marginRightTop.y * screenHeight;
		} else {
			leftBottom = leftBottom + marginLeftBottom;
			rightTop = rightTop - marginRightTop;
		}

		// нарезка цели по правому-верхнему краю экрана
		Vector2 delta = newViewportPos - rightTop;
		// Right and top are clamped first, then left and bottom, so with a margin box narrower
		// than zero the left-bottom edge wins.
		if (delta.x > 0.0f)
			newViewportPos.x -= delta.x;
		if (delta.y > 0.0f)
			newViewportPos.y -= delta.y;

		// нарезка цели по левому-нижнему краю экрана
		delta = newViewportPos - leftBottom;
		if (delta.x < 0.0f)
			newViewportPos.x -= delta.x;
		if (delta.y < 0.0f)
			newViewportPos.y -= delta.y;

		transform.position = new Vector3(newViewportPos.x, newViewportPos.y, transform.position.z);
	}
}
