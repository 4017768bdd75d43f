/**
 * The built-in constructors and global objects of ECMAScript 3.
 * @document
 */

/**
 * The base of every object.
 * @constructor
 * @param {Object} value The value to make an object of.
 */
function Object(value) {
}

/**
 * Returns a string that represents the object.
 * @returns {String} The string.
 */
Object.prototype.toString = function() {
};

/**
 * Returns the primitive value of the object.
 * @returns {Object} The value.
 */
Object.prototype.valueOf = function() {
};

/**
 * Tells whether the object has a property of its own with the given name.
 * @param {String} name The name of the property.
 * @returns {Boolean} True if it has one.
 */
Object.prototype.hasOwnProperty = function(name) {
};

/**
 * A function.
 * @constructor
 * @param {String} body The body of the function.
 */
function Function(body) {
}

/**
 * The number of arguments that the function declares.
 * @type Number
 */
Function.prototype.length = 0;

/**
 * Calls the function with the given object as this and an array of arguments.
 * @param {Object} thisArg The object to call the function on.
 * @param {Array} args The arguments.
 * @returns {Object} What the function returns.
 */
Function.prototype.apply = function(thisArg, args) {
};

/**
 * Calls the function with the given object as this.
 * @param {Object} thisArg The object to call the function on.
 * @returns {Object} What the function returns.
 */
Function.prototype.call = function(thisArg) {
};

/**
 * An ordered list of values.
 * @constructor
 * @param {Number} length The length of the new array.
 */
function Array(length) {
}

/**
 * The number of items.
 * @type Number
 */
Array.prototype.length = 0;

/**
 * Returns a new array of this array's items followed by the given ones.
 * @param {Array} items The arrays or values to add.
 * @returns {Array} The new array.
 */
Array.prototype.concat = function(items) {
};

/**
 * Joins the items into one string.
 * @param {String} separator The text between the items.
 * @returns {String} The joined items.
 */
Array.prototype.join = function(separator) {
};

/**
 * Removes the last item.
 * @returns {Object} The removed item.
 */
Array.prototype.pop = function() {
};

/**
 * Adds an item at the end.
 * @param {Object} item The item to add.
 * @returns {Number} The new length.
 */
Array.prototype.push = function(item) {
};

/**
 * Reverses the order of the items.
 * @returns {Array} This array.
 */
Array.prototype.reverse = function() {
};

/**
 * Returns a part of the array.
 * @param {Number} start The first index.
 * @param {Number} end The index after the last.
 * @returns {Array} The part.
 */
Array.prototype.slice = function(start, end) {
};

/**
 * Sorts the items.
 * @param {Function} compare Compares two items.
 * @returns {Array} This array.
 */
Array.prototype.sort = function(compare) {
};

/**
 * A sequence of characters.
 * @constructor
 * @param {Object} value The value to make a string of.
 */
function String(value) {
}

/**
 * The number of characters.
 * @type Number
 */
String.prototype.length = 0;

/**
 * Returns the character at the given position.
 * @param {Number} index The position.
 * @returns {String} The character.
 */
String.prototype.charAt = function(index) {
};

/**
 * Returns the position of the first occurrence of the given text.
 * @param {String} search The text to find.
 * @returns {Number} The position, or -1.
 */
String.prototype.indexOf = function(search) {
};

/**
 * Replaces the matches of a pattern.
 * @param {RegExp} pattern What to replace.
 * @param {String} replacement What to put in its place.
 * @returns {String} The new string.
 */
String.prototype.replace = function(pattern, replacement) {
};

/**
 * Splits the string into an array of strings.
 * @param {String} separator Where to split.
 * @returns {Array} The parts.
 */
String.prototype.split = function(separator) {
};

/**
 * Returns a part of the string.
 * @param {Number} start The first index.
 * @param {Number} end The index after the last.
 * @returns {String} The part.
 */
String.prototype.substring = function(start, end) {
};

/**
 * Returns the string in lower case.
 * @returns {String} The lower-case string.
 */
String.prototype.toLowerCase = function() {
};

/**
 * Returns the string in upper case.
 * @returns {String} The upper-case string.
 */
String.prototype.toUpperCase = function() {
};

/**
 * A numeric value.
 * @constructor
 * @param {Object} value The value to make a number of.
 */
function Number(value) {
}

/**
 * Formats the number with a fixed number of decimals.
 * @param {Number} digits The number of digits after the point.
 * @returns {String} The formatted number.
 */
Number.prototype.toFixed = function(digits) {
};

/**
 * A logical value, true or false.
 * @constructor
 * @param {Object} value The value to make a boolean of.
 */
function Boolean(value) {
}

/**
 * A point in time.
 * @constructor
 * @param {Number} time Milliseconds since 1 January 1970 UTC.
 */
function Date(time) {
}

/**
 * Returns the year.
 * @returns {Number} The year.
 */
Date.prototype.getFullYear = function() {
};

/**
 * Returns the milliseconds since 1 January 1970 UTC.
 * @returns {Number} The time.
 */
Date.prototype.getTime = function() {
};

/**
 * A regular expression.
 * @constructor
 * @param {String} pattern The pattern.
 * @param {String} flags The flags: g, i and m.
 */
function RegExp(pattern, flags) {
}

/**
 * The text of the pattern.
 * @type String
 */
RegExp.prototype.source = 0;

/**
 * Searches the text for a match.
 * @param {String} text The text to search.
 * @returns {Array} The match, or null.
 */
RegExp.prototype.exec = function(text) {
};

/**
 * Tells whether the text holds a match.
 * @param {String} text The text to search.
 * @returns {Boolean} True if it does.
 */
RegExp.prototype.test = function(text) {
};

/**
 * An error thrown at run time.
 * @constructor
 * @param {String} message The description of the error.
 */
function Error(message) {
}

/**
 * The description of the error.
 * @type String
 */
Error.prototype.message = 0;

/**
 * The name of the kind of error.
 * @type String
 */
Error.prototype.name = 0;

/**
 * The mathematical constants and functions.
 */
var Math = {
	/**
	 * The ratio of a circle's circumference to its diameter.
	 * @type Number
	 */
	PI: 3.141592653589793,

	/**
	 * Returns the absolute value of a number.
	 * @param {Number} x A number.
	 * @returns {Number} The absolute value.
	 */
	abs: function(x) {
	},

	/**
	 * Returns the largest integer not greater than a number.
	 * @param {Number} x A number.
	 * @returns {Number} The integer.
	 */
	floor: function(x) {
	},

	/**
	 * Returns the larger of two numbers.
	 * @param {Number} x A number.
	 * @param {Number} y Another number.
	 * @returns {Number} The larger number.
	 */
	max: function(x, y) {
	},

	/**
	 * Returns the smaller of two numbers.
	 * @param {Number} x A number.
	 * @param {Number} y Another number.
	 * @returns {Number} The smaller number.
	 */
	min: function(x, y) {
	},

	/**
	 * Returns a pseudo-random number from 0 up to 1.
	 * @returns {Number} The number.
	 */
	random: function() {
	},

	/**
	 * Returns a number rounded to the nearest integer.
	 * @param {Number} x A number.
	 * @returns {Number} The integer.
	 */
	round: function(x) {
	},

	/**
	 * Returns the square root of a number.
	 * @param {Number} x A number.
	 * @returns {Number} The square root.
	 */
	sqrt: function(x) {
	}
};
