// Lang is ResxEdit.Lang (007): most files call it without naming its namespace.
global using ResxEdit;
