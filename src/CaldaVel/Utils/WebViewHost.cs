/*
 * Exposes a method to COM with a dual interface. The method reports the text of the shape selected
 * in PowerPoint as JSON holding the slide id, the shape id and the text, so that the text can be
 * tied back to its exact shape.
 */
using System;
using CaldaVel.Entity;

namespace CaldaVel.Utils
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class WebViewHost
    {
        #region 선택된 PPT 텍스트 입력 박스 목록 조회 및 본문 반환
        /// <summary>
        /// 선택된 PPT 텍스트 입력 박스 목록 조회 및 본문 반환
        /// </summary>
        /// <returns></returns>
        public string GetSlideShape()
        {
            string content = "";
            try
            {
                // Works only when exactly one slide is selected; otherwise the result is the empty
                // string.
                if (PPTApp.App.ActiveWindow.Selection.SlideRange.Count == 1)
                {
                    foreach (Microsoft.Office.Interop.PowerPoint.Shape shape in PPTApp.App.ActiveWindow.Selection.ShapeRange)
                    {
                        Microsoft.Office.Core.MsoShapeType type = shape.Type;
                        // The first selected text box, placeholder or AutoShape wins and the loop
                        // stops, with its text trimmed. Other shape types are skipped.
                        if (type == Microsoft.Office.Core.MsoShapeType.msoTextBox || type == Microsoft.Office.Core.MsoShapeType.msoPlaceholder || type == Microsoft.Office.Core.MsoShapeType.msoAutoShape)
                        {
                            string text = shape.TextFrame2.TextRange.Text.Trim();
                            content = System.Text.Json.JsonSerializer.Serialize(new OptimizeContent
                            {
                                slideId = PPTApp.App.ActiveWindow.Selection.SlideRange[1].SlideID.ToString(),
                                content = text,
                                shapeId = shape.Id.ToString()
                            });
                            break;
                        }
                        else
                        {
                            if (type == Microsoft.Office.Core.MsoShapeType.msoGroup)
                            {
                                // For a group, the first selected child shape is used rather than
                                // the group itself, and its text is not trimmed.
                                Microsoft.Office.Interop.PowerPoint.Shape childShape = PPTApp.App.ActiveWindow.Selection.ChildShapeRange[1];
                                string text = childShape.TextFrame2.TextRange.Text;
                                content = System.Text.Json.JsonSerializer.Serialize(new OptimizeContent
                                {
                                    slideId = PPTApp.App.ActiveWindow.Selection.SlideRange[1].SlideID.ToString(),
                                    content = text,
                                    shapeId = childShape.Id.ToString()
                                });
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // If any call fails, for example reading shapes when only a slide is selected, a
                // selected slide is still reported with empty text and shape id "0".
                if (CommonUtil.IsSlideSelected())
                {
                    content = System.Text.Json.JsonSerializer.Serialize(new OptimizeContent
                    {
                        slideId = PPTApp.App.ActiveWindow.Selection.SlideRange[1].SlideID.ToString(),
                        content = "",
                        shapeId = "0"
                    });
                }
            }


            return content;
        }
        #endregion

    }
}
