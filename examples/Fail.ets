; the check fails: the field holds 'Mary'
#Application App
*FillField Name
 Value = %UserName%
*CheckField Name
 Value = Ann
