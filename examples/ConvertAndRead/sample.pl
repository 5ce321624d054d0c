# A sample peak list for the test conversion server (README.md, "The peak list format").
H	SampleName	Caffeine standard
H	InstrumentName	TestMS
H	MeasurementDate	2026-12-13
F	1	MS	AB::MS: Mode=Centroid; Type=Q1 Scan; Polarity=Positive;
S	1	0.50	1	+	-	138.07:1200 195.09:5400 217.07:800
S	2	0.75	1	+	-	138.07:1500 195.09:23000 217.07:950
S	3	1.00	1	+	-	138.07:1300 195.09:9100 217.07:700
F	2	MS	AB::MS: Mode=Centroid; Type=Product Ion; Polarity=Positive;
S	1	0.76	2	+	195.09	110.07:400 138.07:2600
