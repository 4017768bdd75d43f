/**
 * @namespace shapes Shapes that can be measured and described.
 */

/**
 * A named shape, the base of every other shape.
 * A shape is measured by <c>area</c>.
 * @constructor
 * @param {String} name The name of the shape.
 */
shapes.Shape = function(name) {
	/**
	 * The name of the shape.
	 * @type String
	 */
	this.name = name;

	/**
	 * How often the shape was measured.
	 */
	var measured = 0;
};

/**
 * Measures the shape.
 * @returns {Number} The area of the shape.
 */
shapes.Shape.prototype.area = function() {
	return 0;
};

/**
 * Describes the shape.
 * @returns {String} The name and the area of the shape.
 */
shapes.Shape.prototype.describe = function() {
	return this.name + ": " + this.area();
};

/**
 * A circle.
 * @constructor
 * @param {Number} radius The radius of the circle.
 * @event resized Raised when the radius changes.
 * @author Example Author
 * @since 1.0
 */
shapes.Circle = function(radius) {
	/**
	 * The radius of the circle.
	 * @type Number
	 */
	this.radius = radius;
};

shapes.Circle.prototype = new shapes.Shape();

/**
 * Measures the circle.
 * @returns {Number} Pi times the square of the radius.
 */
shapes.Circle.prototype.area = function() {
	return Math.PI * this.radius * this.radius;
};

/**
 * Checks that the radius is not negative.
 * @private
 * @returns {Boolean} True if the radius can be used.
 */
shapes.Circle.prototype.check = function() {
	return this.radius >= 0;
};

/**
 * The colours that a shape can be drawn in.
 */
shapes.Colors = {
	/**
	 * Red.
	 */
	red: "#f00",

	/**
	 * Green.
	 */
	green: "#0f0"
};
