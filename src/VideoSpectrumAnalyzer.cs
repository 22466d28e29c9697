/*
 * Plots a rough frequency spectrum of a video frame. Each Update copies the render texture into a
 * CPU texture and samples resolution pixels across its middle row as luminance. It then transforms
 * those samples and draws the log-scaled magnitudes on a LineRenderer. The buffers and point count
 * are sized once in Start from resolution.
 */
using System;
using UnityEngine;

public class VideoSpectrumAnalyzer : MonoBehaviour
{
    public RenderTexture videoRenderTexture; // Assign this from the video player
    public LineRenderer spectrumLineRenderer;
    public int resolution = 256;
    private Texture2D videoFrameTexture;
    private float[] luminanceData;
    private float[] fftResult;

    void Start()
    {
        videoFrameTexture = new Texture2D(videoRenderTexture.width, videoRenderTexture.height, TextureFormat.RGB24, false);
        luminanceData = new float[resolution];
        fftResult = new float[resolution];
    
        spectrumLineRenderer.positionCount = resolution;
    }

    void Update()
    {
        // Capture frame from video
        RenderTexture.active = videoRenderTexture;
        videoFrameTexture.ReadPixels(new Rect(0, 0, videoRenderTexture.width, videoRenderTexture.height), 0, 0);
        videoFrameTexture.Apply();
        RenderTexture.active = null;
    
        // Convert to luminance
        for (int i = 0; i < resolution; i++)
        {
            // Samples are spread evenly across the width using integer math; for example, width
            // 1920 and resolution 256 give x = 0, 7, 15 and so on.
            Color pixelColor = videoFrameTexture.GetPixel(i * videoFrameTexture.width / resolution, videoFrameTexture.height / 2);
            float luminance = (pixelColor.r + pixelColor.g + pixelColor.b) / 3;
            luminanceData[i] = luminance;
        }

        // FFT
        fftResult = FFT(luminanceData);

        // Update the LineRenderer
        for (int i = 0; i < resolution; i++)
        {
            // The +1 keeps zero magnitude at height 0; a magnitude of 9 gives 10.
            float height = Mathf.Log10(fftResult[i] + 1) * 10;
            spectrumLineRenderer.SetPosition(i, new Vector3(i, height, 0));
        }
    }

    /// <summary>
    /// Computes the discrete Fourier transform directly, summing every sample for every bin, so 256
    /// samples cost 65,536 terms per frame; each result is the magnitude of that bin.
    /// </summary>
    private float[] FFT(float[] data)
    {
        int n = data.Length;
        float[] result = new float[n];

        for (int k = 0; k < n; k++)
        {
            float real = 0;
            float imag = 0;

            for (int t = 0; t < n; t++)
            {
                float angle = 2 * Mathf.PI * t * k / n;
                real += data[t] * Mathf.Cos(angle);
                imag += -data[t] * Mathf.Sin(angle);
            }

            result[k] = Mathf.Sqrt(real * real + imag * imag);
        }

        return result;
    }
}
