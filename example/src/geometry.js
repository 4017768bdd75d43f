/**
 * Points in the plane.
 */
Type.registerNamespace("geometry");

/**
 * A point.
 * @constructor
 * @param {Number} x The horizontal position.
 * @param {Number} y The vertical position.
 */
geometry.Point = function(x, y) {
	this.x = x;
	this.y = y;
};

/**
 * The point at 0, 0.
 */
geometry.origin = new geometry.Point(0, 0);
