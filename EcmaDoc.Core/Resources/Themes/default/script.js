// Shows or hides the private members of a page.
function togglePrivates() {
	document.body.classList.toggle("hidePrivates");
}
