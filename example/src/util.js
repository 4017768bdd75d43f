/**
 * The version of the library.
 * @type String
 */
var VERSION = "1.0";

/**
 * Adds up the areas of the given shapes.
 * @param {Array} list The shapes to measure, each a <see type="shapes.Shape"/>.
 * @returns {Number} The total area.
 */
function totalArea(list) {
	var total = 0;
	for (var i = 0; i < list.length; i++) {
		total += list[i].area();
	}
	return total;
}
