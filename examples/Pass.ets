; fills a field with an alias's value and checks it
#Application App
*FillField Name
 Value = %UserName%
*CheckField Name
 Value = Mary
*CheckField Name
 Value != John
